/*
 * Holds, in one static class, every rule of the VIF field editor: a builder for each field and
 * each nested list (a required-when predicate, an optional update, a validity check, an on-load
 * action and parent ids), plus dependency groups whose members are checked together. The static
 * constructor fills these tables. BeginFieldDefsInit then takes the component's fields, and
 * FinishFieldDefsInit turns builders and groups into an ancestor graph, copies the schema into the
 * first component and selects it. Populators create fresh fields for router, endpoint, PDO, SVID
 * and mode bundles. ValidateDataBundle runs a marking pass, an update pass and a validation pass
 * over one bundle, and the rest covers obsolete-name import, default names and aligned text
 * output.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Runtime.InteropServices;
using System.Linq;
using System.Collections;

namespace XmlVifEditor
{
    /// <summary>
    /// Contains all the editable VIF fields, grouped and in display order
    /// </summary>
    public static class VIFDefs
    {
        /// <summary>
        /// Shared diagnostic wording for a string field whose text is empty or consists only of
        /// whitespace.
        /// </summary>
        public const string BadStringEditDiagnosticText = "This field shall have at least one non-whitespace character.";

        // Initialization

        public static string VifName { get; set; }

        /// <summary>
        /// Component-level fields handed to BeginFieldDefsInit, keyed by id. Only ids that already
        /// have a builder in VifFieldBuilders get in, and each id only once. ComponentPopulator
        /// turns this map into the component's item dictionary.
        /// </summary>
        static Dictionary<VIFId, VIFField>                  TempUnorderedBaseFields;
        /// <summary>
        /// One builder per field id, filled only by AddVifFieldBuilder in the static constructor,
        /// which throws on a second entry for the same id. BeginFieldDefsInit refuses any field
        /// whose id has no entry here.
        /// </summary>
        static readonly Dictionary<VIFId, VIFFieldBuilder>  VifFieldBuilders;
        /// <summary>
        /// One builder per nested list type (routers, endpoints, PDOs, SVIDs, modes), filled by
        /// AddCollectionBuilder with the same no-duplicate rule as the field builders.
        /// </summary>
        static readonly Dictionary<BundleId, CollectionBuilder>  CollectionBuilders;
        /// <summary>
        /// Field builders and list builders merged under ValidatableId keys. A ValidatableId
        /// carries either a field id or a bundle id, so the two kinds cannot collide. This map is
        /// what AncestorBuilder and UpdateAncestors work from.
        /// </summary>
        static readonly Dictionary<ValidatableId, IDescendentBuilder> Builders;
        /// <summary>
        /// Lookup from the lower-case names of older VIF fields to their obsolete id and value
        /// kind, filled once in the static constructor.
        /// </summary>
        public static readonly Dictionary<string, ObsoleteFieldAndType> StringToObsoleteVifId;
        /// <summary>
        /// For each field that lives in a nested bundle, the chain of bundle types from the
        /// component down to it. GetFieldContainer consumes one index per entry. A field absent
        /// from this map lives directly in the component.
        /// </summary>
        public static readonly Dictionary<VIFId, List<BundleId>> FieldTypes;
        /// <summary>
        /// Groups of fields and lists that are updated and validated together. FinishFieldDefsInit
        /// passes them to AncestorBuilder along with Builders.
        /// </summary>
        public static readonly List<DependencyGroupBuilder> DependencyGroupBuilders;


        // Controls

        public static char[] BadFileNameChars { get; }

        /// <summary>
        /// All components of the loaded VIF. FinishFieldDefsInit puts a full copy of the schema at
        /// index 0. Being observable, the collection raises change notifications to anything bound
        /// to it.
        /// </summary>
        public static ObservableCollection<ComponentBundle> ComponentList { get; }

        /// <summary>
        /// Index into ComponentList of the selected component. SwitchToComponent sets it to -1 when
        /// the list is empty. GetItem and FindFieldById use it without a range check when no
        /// container is given.
        /// </summary>
        public static int ComponentIndex { get; set; }

        /// <summary>
        /// UI control for each component-level field id, filled only by the Add* overloads that
        /// take controls. CheckIfAdded refuses any id already present here, even when a
        /// control-free overload is called.
        /// </summary>
        public static Dictionary<VIFId, ControlInterface> ComponentControls { get; private set; }

        /// <summary>
        /// Template component that every component is copied from. InitRootContainerDef creates it,
        /// the Add* helpers use it as the default container, and SwitchToComponent attaches the
        /// component-level UI through it.
        /// </summary>
        static ComponentBundle ComponentDataBundleSchema { get; set; }

        static Dictionary<ValidatableId, ValidatableItem> ProductData { get; set; }

        /// <summary>
        /// UI control set for each list type, keyed by bundle id and filled by
        /// AddCollectionControl. A later call for the same type replaces the earlier entry.
        /// </summary>
        public static Dictionary<BundleId, ControlInterface> CollectionControls { get; private set; }
    
        public static DebugOptions DebugOptions { get; set; }

        /// <summary>
        /// Ancestor graph built in FinishFieldDefsInit. UpdateAncestors reads from it, so
        /// FinishFieldDefsInit must have run first.
        /// </summary>
        static AncestorBuilder AncestorBuilder { get; set; }

        /// <summary>
        /// Tab control that GenerateTextOutput, ValidateDataBundle, SwitchToComponent and the go-to
        /// helpers call into. It can only be set from outside, and it must be set before any of
        /// those run, or the call on a null reference throws.
        /// </summary>
        public static VIFTabControl VIFTabControl { private get; set; }

        /// <summary>
        /// Fills every rule table exactly once; the language runs it before the first use of any
        /// static member. A duplicate id passed to AddVifFieldBuilder or AddCollectionBuilder
        /// throws inside this constructor, which surfaces as a TypeInitializationException and
        /// leaves the class unusable. The copies into Builders come after all builders are
        /// registered, so the order of the sections matters.
        /// </summary>
        static VIFDefs()
        {
            ComponentList                   = new ObservableCollection<ComponentBundle>();
            ComponentControls               = new Dictionary<VIFId, ControlInterface>();
            CollectionControls              = new Dictionary<BundleId, ControlInterface>();
            TempUnorderedBaseFields         = new Dictionary<VIFId, VIFField>();
            VifFieldBuilders                = new Dictionary<VIFId, VIFFieldBuilder>();
            CollectionBuilders              = new Dictionary<BundleId, CollectionBuilder>();
            Builders                        = new Dictionary<ValidatableId, IDescendentBuilder>();
            FieldTypes                      = new Dictionary<VIFId, List<BundleId>>();
            DependencyGroupBuilders         = new List<DependencyGroupBuilder>();
            // The platform's list of characters that are not allowed in file names.
            // SanitizeFileName splits on exactly these characters.
            BadFileNameChars                = System.IO.Path.GetInvalidFileNameChars();

            // Keys are the lower-case names ReadVif looks up; a string field keeps its '$'. Numeric
            // and YES/NO values go to VIFFieldNumeric fields, string values to VIFFieldString fields.
            StringToObsoleteVifId           = new Dictionary<string, ObsoleteFieldAndType>
            {
                { "$product_name",                  new ObsoleteFieldAndType(ObsoleteVIFId.Product_Name,                ObsoleteFieldType.String) },
                { "$version_info",                  new ObsoleteFieldAndType(ObsoleteVIFId.Version_Info,                ObsoleteFieldType.String) },
                { "externally_powered",             new ObsoleteFieldAndType(ObsoleteVIFId.Externally_Powered,          ObsoleteFieldType.YesNo) },
                { "type_c_host_speed",              new ObsoleteFieldAndType(ObsoleteVIFId.Type_C_Host_Speed,           ObsoleteFieldType.Numeric) },
                { "type_c_device_speed",            new ObsoleteFieldAndType(ObsoleteVIFId.Type_C_Device_Speed,         ObsoleteFieldType.Numeric) },
                { "type_c_battery_powered",         new ObsoleteFieldAndType(ObsoleteVIFId.Type_C_Battery_Powered,      ObsoleteFieldType.YesNo) },
                { "type_c_bc_1_2_support",          new ObsoleteFieldAndType(ObsoleteVIFId.Type_C_BC_1_2_Support,       ObsoleteFieldType.Numeric) },
                { "product_type_sop",               new ObsoleteFieldAndType(ObsoleteVIFId.Product_Type_SOP,            ObsoleteFieldType.Numeric) },
                { "uut_device_type",                new ObsoleteFieldAndType(ObsoleteVIFId.UUT_Device_Type,             ObsoleteFieldType.Numeric) },
                { "type_c_is_alt_mode_device",      new ObsoleteFieldAndType(ObsoleteVIFId.Type_C_Is_Alt_Mode_Device,   ObsoleteFieldType.YesNo) },
                { "product_total_source_power",     new ObsoleteFieldAndType(ObsoleteVIFId.Product_Total_Source_Power,  ObsoleteFieldType.Numeric) },
                { "cable_sop_pp_controller",        new ObsoleteFieldAndType(ObsoleteVIFId.Cable_SOP_PP_controller,     ObsoleteFieldType.YesNo) },
                { "fr_swap_reqd_type_c_current",    new ObsoleteFieldAndType(ObsoleteVIFId.FR_Swap_Reqd_Type_C_Current, ObsoleteFieldType.Numeric) },
                { "fr_swap_supported_as_source",    new ObsoleteFieldAndType(ObsoleteVIFId.FR_Swap_Supported_As_Source, ObsoleteFieldType.YesNo) }
            };

            // Bundle types from the component down to the bundle holding each nested field, one
            // index per type, as the populators nest them.
            void AddFieldTypes(List<BundleId> types, params VIFId[] ids)
            {
                // Every id gets the same list instance, not a copy, so changing one chain after
                // this point would change it for all the ids passed together.
                foreach(var id in ids)
                {
                    // Indexer assignment, so a second call for the same id replaces its chain
                    // instead of throwing.
                    FieldTypes[id]  = types;
                }
            }

            // Router fields sit one level below the component, so a single router index locates
            // them.
            AddFieldTypes(new List<BundleId> { BundleId.USB4RouterList },
                VIFId.USB4_Router_ID, VIFId.USB4_Silicon_VID, VIFId.USB4_Num_Lane_Adapters, VIFId.USB4_Num_USB3_DN_Adapters,
                VIFId.USB4_Num_DP_IN_Adapters, VIFId.USB4_Num_DP_OUT_Adapters, VIFId.USB4_Num_PCIe_DN_Adapters,
                VIFId.USB4_TBT3_Not_Supported, VIFId.USB4_PCIe_Wake_Supported, VIFId.USB4_USB3_Wake_Supported,
                VIFId.USB4_Num_Unused_Adapters, VIFId.USB4_TBT3_VID, VIFId.USB4_PCIe_Switch_Vendor_ID,
                VIFId.USB4_PCIe_Switch_Device_ID, VIFId.USB4_Num_PCIe_Endpoints);
            // Endpoint fields sit two levels down. With indexes {1, 0}, GetFieldContainer first
            // takes child 1 of the router list, then child 0 of that router's endpoint list.
            AddFieldTypes(new List<BundleId> { BundleId.USB4RouterList, BundleId.PCIeEndpointList },
                VIFId.USB4_PCIe_Endpoint_Vendor_ID, VIFId.USB4_PCIe_Endpoint_Device_ID, VIFId.USB4_PCIe_Endpoint_Class_Code);
            // Source PDO fields live one level down, inside one bundle of the source PDO list.
            AddFieldTypes(new List<BundleId> { BundleId.SrcPdoList },
                VIFId.Src_PDO_Supply_Type, VIFId.Src_PDO_Peak_Current, VIFId.Src_PDO_Voltage, VIFId.Src_PDO_Max_Current,
                VIFId.Src_PDO_Min_Voltage, VIFId.Src_PDO_Max_Voltage, VIFId.Src_PDO_Max_Power, VIFId.Src_PD_OCP_OC_Debounce,
                VIFId.Src_PD_OCP_OC_Threshold, VIFId.Src_PD_OCP_UV_Debounce, VIFId.Src_PD_OCP_UV_Threshold_Type,
                VIFId.Src_PD_OCP_UV_Threshold);
            // Sink PDO fields live one level down, inside one bundle of the sink PDO list.
            AddFieldTypes(new List<BundleId> { BundleId.SnkPdoList },
                VIFId.Snk_PDO_Supply_Type, VIFId.Snk_PDO_Voltage, VIFId.Snk_PDO_Op_Power, VIFId.Snk_PDO_Min_Voltage,
                VIFId.Snk_PDO_Max_Voltage, VIFId.Snk_PDO_Op_Current);
            // SOP SVID fields live one level down; their modes sit one level further, inside each
            // SVID.
            AddFieldTypes(new List<BundleId> { BundleId.SOPSVIDList },
                VIFId.SVID_SOP, VIFId.SVID_Modes_Fixed_SOP, VIFId.SVID_Num_Modes_Min_SOP, VIFId.SVID_Num_Modes_Max_SOP);
            // SOP mode fields need two indexes: one for the SVID and one for the mode within it.
            AddFieldTypes(new List<BundleId> { BundleId.SOPSVIDList, BundleId.SOPSVIDModeList },
                VIFId.SVID_Mode_Enter_SOP, VIFId.SVID_Mode_Recog_Mask_SOP, VIFId.SVID_Mode_Recog_Value_SOP);
            // Cable SVID fields mirror the SOP layout in a separate pair of lists.
            AddFieldTypes(new List<BundleId> { BundleId.CableSVIDList },
                VIFId.SVID, VIFId.SVID_Modes_Fixed, VIFId.SVID_Num_Modes_Min, VIFId.SVID_Num_Modes_Max);
            // Cable mode fields need two indexes, the cable SVID first and then the mode.
            AddFieldTypes(new List<BundleId> { BundleId.CableSVIDList, BundleId.CableSVIDModeList },
                VIFId.SVID_Mode_Enter, VIFId.SVID_Mode_Recog_Mask, VIFId.SVID_Mode_Recog_Value);

            // Required-when rules of the tabs, and the fields each one reads (the parents).
            var pdPort          = IsNonEMarkerPortWithPD;
            // Parent lists are recorded as the item's parents for AncestorBuilder.
            // ValidateDataBundle re-runs the update of any item that descends from the trigger, so
            // an item's update only follows a field if that field is listed here.
            var pdIds           = new List<VIFId> { VIFId.USB_PD_Support, VIFId.PD_Port_Type };
            // A PD 3 port: a non-eMarker PD port whose specification revision equals the PD 3
            // value.
            var pd3             = VIFDefsHelperFunctions.And(pdPort, IsPD3);
            // The copy constructor plus an initializer leaves pdIds unchanged. pd3Ids becomes
            // pdIds with the revision field appended, and the lists below are extended the same
            // way.
            var pd3Ids          = new List<VIFId>(pdIds) { VIFId.PD_Specification_Revision };
            // Type-C rules apply only when the connector is Type-C and the state machine field
            // itself passes validation.
            var typeC           = VIFDefsHelperFunctions.And(IsTypeC, ValidTypeCStateMachine);
            var typeCIds        = new List<VIFId> { VIFId.Connector_Type, VIFId.Type_C_State_Machine };
            var usb4Ids         = new List<VIFId> { VIFId.USB4_Supported };
            // The three port fields that the product-wide USB4 predicates read: whether the port
            // is USB4, and its DFP and UFP support.
            var usb4ProdIds     = new List<VIFId> { VIFId.USB4_Supported, VIFId.USB4_DFP_Supported, VIFId.USB4_UFP_Supported };
            var powerIds        = new List<VIFId> { VIFId.Connector_Type, VIFId.Type_C_State_Machine };
            var hostIds         = new List<VIFId> { VIFId.Connector_Type, VIFId.Type_C_Can_Act_As_Host, VIFId.Host_Supports_USB_Data };
            // A device-side field is required only when the port can act as a USB device and
            // Device_Supports_USB_Data is 1.
            var device          = VIFDefsHelperFunctions.And(IsUsbDevice, VIFDefsHelperFunctions.IsEqual(VIFId.Device_Supports_USB_Data, 1));
            var deviceIds       = new List<VIFId> { VIFId.Connector_Type, VIFId.Type_C_Can_Act_As_Device, VIFId.Host_Is_Embedded, VIFId.Device_Supports_USB_Data };
            var devicePortIds   = new List<VIFId> { VIFId.Connector_Type, VIFId.Type_C_Can_Act_As_Device, VIFId.Type_C_Can_Act_As_Host };
            // Validity check: the default validity test combined with the product-wide rule on how
            // many ports may act as a device.
            var devicePorts     = VIFDefsHelperFunctions.And(VIFDefsHelperFunctions.DefaultIsValid(), UsbDataProductHasCorrectNumberOfDevicePorts);
            var pdSource        = VIFDefsHelperFunctions.And(pdPort, IsPdSource);
            var pdSink          = VIFDefsHelperFunctions.And(pdPort, IsPdSink);
            var dualRole        = VIFDefsHelperFunctions.And(pdPort, PdDualRole);
            var discoverId      = VIFDefsHelperFunctions.And(pdPort, RespondsDiscoverIdSop);
            var discoverIdIds   = new List<VIFId>(pdIds) { VIFId.Responds_To_Discov_SOP_UFP, VIFId.Responds_To_Discov_SOP_DFP };
            // SOP mode fields need Discover Identity support and Modal_Operation_Supported_SOP
            // equal to 1.
            var sopModes        = VIFDefsHelperFunctions.And(discoverId, VIFDefsHelperFunctions.IsEqual(VIFId.Modal_Operation_Supported_SOP, 1));
            var sopModesIds     = new List<VIFId>(discoverIdIds) { VIFId.Modal_Operation_Supported_SOP };
            // AMA fields need Discover Identity support and a UFP SOP product type equal to the
            // AMA value.
            var ama             = VIFDefsHelperFunctions.And(discoverId, IsAma);
            var amaIds          = new List<VIFId>(discoverIdIds) { VIFId.Product_Type_UFP_SOP };
            // Cable modes apply only to a cable product whose Modal_Operation_Supported is 1.
            var cableModes      = VIFDefsHelperFunctions.And(IsCable, VIFDefsHelperFunctions.IsEqual(VIFId.Modal_Operation_Supported, 1));
            var cableModesIds   = new List<VIFId> { VIFId.Modal_Operation_Supported };
            var srcPdoIds       = new List<VIFId> { VIFId.Src_PDO_Supply_Type };
            var snkPdoIds       = new List<VIFId> { VIFId.Snk_PDO_Supply_Type };
            var ocpIds          = new List<VIFId> { VIFId.PD_OC_Protection, VIFId.PD_OCP_Method };
            // OC threshold and debounce fields apply when OC protection is 1 and the method is OCR
            // or both.
            var ocp             = VIFDefsHelperFunctions.And(VIFDefsHelperFunctions.IsEqual(VIFId.PD_OC_Protection, 1), VIFDefsHelperFunctions.IsOneOf(VIFId.PD_OCP_Method, Value.PdOcpOcr, Value.PdOcpBoth));
            // UV fields apply when OC protection is 1 and the method is UVR or both, so choosing
            // both enables the OC and UV field sets together.
            var uvp             = VIFDefsHelperFunctions.And(VIFDefsHelperFunctions.IsEqual(VIFId.PD_OC_Protection, 1), VIFDefsHelperFunctions.IsOneOf(VIFId.PD_OCP_Method, Value.PdOcpUvr, Value.PdOcpBoth));
            // Always-true predicate for nested lists whose enclosing bundle already carries its
            // own required-when rule.
            var allBundles      = VIFDefsHelperFunctions.AlwaysTrue;
            // Adapts PdPowerAsValidate to the validity-check signature. The field argument is
            // dropped and the value is fetched again by id from the container.
            Func<VIFId, Func<ValidatableItem, ValidatableItem, DataBundle, bool>> pdPowerAs =
                id => (field, caller, container) => PdPowerAsValidate(id, container, caller);
            // Binds the helper's method group to a delegate variable so the builder calls below
            // stay short.
            Func<VIFId, long, Func<ValidatableItem, ValidatableItem, DataBundle, bool>> isEqual = VIFDefsHelperFunctions.IsEqual;

            // Short alias; every AddVifFieldBuilder call below writes into VifFieldBuilders.
            var d               = VifFieldBuilders;

            // VIF Product
            AddVifFieldBuilder(d, VIFId.Certification_Type,                     null,                       null,   null,   null);
            // Arguments in order: id, required-when predicate, update action, validity check and
            // parent field ids, then optionally parent bundle ids and an on-load action. Null
            // marks a part as absent.
            AddVifFieldBuilder(d, VIFId.Product_VID,                            null,                       null,   null,   null);

            // VIF Component
            AddVifFieldBuilder(d, VIFId.Port_Label,                             null,                       null,   null,   null);
            // Its on-load action sets the connector to Type-C when an older file gave a non-cable
            // UUT device type.
            AddVifFieldBuilder(d, VIFId.Connector_Type,                         null,                       null,   null,   null, null, OnLoadConnectorType);
            // PD_Port_Type and VCONN_Swap_To_On_Supported are parents because
            // CaptiveOrSourcesVconnUpdate reads them to limit this field's options.
            AddVifFieldBuilder(d, VIFId.Captive_Cable,                          IsTypeC,                    null,   null,   new List<VIFId> { VIFId.Connector_Type, VIFId.PD_Port_Type, VIFId.VCONN_Swap_To_On_Supported });
            // USB4 support is asked of cables and of Type-C ports only.
            AddVifFieldBuilder(d, VIFId.USB4_Supported,                         VIFDefsHelperFunctions.Or(IsCable, IsTypeC), null, null, new List<VIFId> { VIFId.Connector_Type });
            // The router index links a USB4 port to a router bundle, and PortsInRouterCount
            // matches on it.
            AddVifFieldBuilder(d, VIFId.USB4_Router_Index,                      IsUsb4Port,                 null,   null,   usb4Ids);
            // Its on-load action derives PD support from the obsolete UUT device type: the
            // Type-C-only value gives 0, any other set value gives 1.
            AddVifFieldBuilder(d, VIFId.USB_PD_Support,                         VIFDefsHelperFunctions.Or(IsCable, IsTypeC), null, null, new List<VIFId> { VIFId.Connector_Type }, null, OnLoadUsbPdSupport);
            // Its on-load action copies the obsolete UUT device type across as the PD port type,
            // except for the Type-C-only and cable values.
            AddVifFieldBuilder(d, VIFId.PD_Port_Type,                           IsPortWithPD,               null,   null,   new List<VIFId> { VIFId.USB_PD_Support }, null, OnLoadPdPortType);
            AddVifFieldBuilder(d, VIFId.Type_C_State_Machine,                   IsTypeC,                    null,   null,   new List<VIFId> { VIFId.Connector_Type });
            // The on-load action built from an obsolete id carries the value read under the older
            // name over to this field.
            AddVifFieldBuilder(d, VIFId.Port_Battery_Powered,                   null,                       null,   null,   null, null, VIFDefsHelperFunctions.Set(ObsoleteVIFId.Type_C_Battery_Powered));
            // Same carry-over, taking the BC 1.2 value from its older field name.
            AddVifFieldBuilder(d, VIFId.BC_1_2_Support,                         null,                       null,   null,   null, null, VIFDefsHelperFunctions.Set(ObsoleteVIFId.Type_C_BC_1_2_Support));

            // General PD: the SOP* group also applies to cables.
            var sopStar         = VIFDefsHelperFunctions.Or(IsCable, IsPortWithPD);
            // The product type is a VIF-wide value, not a field, so USB_PD_Support is the only
            // parent the SOP* predicate can list.
            var sopStarIds      = new List<VIFId> { VIFId.USB_PD_Support };
            // The SOP* capability fields apply to cables and to PD ports alike, eMarker ports
            // included.
            AddVifFieldBuilder(d, VIFId.PD_Specification_Revision,              sopStar,                    null,   null,   sopStarIds);
            AddVifFieldBuilder(d, VIFId.SOP_Capable,                            sopStar,                    null,   null,   sopStarIds);
            AddVifFieldBuilder(d, VIFId.SOP_P_Capable,                          sopStar,                    null,   null,   sopStarIds);
            AddVifFieldBuilder(d, VIFId.SOP_PP_Capable,                         sopStar,                    null,   null,   sopStarIds);
            AddVifFieldBuilder(d, VIFId.SOP_P_Debug_Capable,                    sopStar,                    null,   null,   sopStarIds);
            AddVifFieldBuilder(d, VIFId.SOP_PP_Debug_Capable,                   sopStar,                    null,   null,   sopStarIds);
            // Security and manufacturer-info fields of a port require PD 3 on a non-eMarker PD
            // port.
            AddVifFieldBuilder(d, VIFId.Security_Msgs_Supported_SOP,            pd3,                        null,   null,   pd3Ids);
            AddVifFieldBuilder(d, VIFId.Manufacturer_Info_Supported_Port,       pd3,                        null,   null,   pd3Ids);
            // VID and PID are required only when the PD 3 port says manufacturer info is supported
            // (1). That flag is added to the parents so changing it re-evaluates them.
            AddVifFieldBuilder(d, VIFId.Manufacturer_Info_VID_Port,             VIFDefsHelperFunctions.And(pd3, isEqual(VIFId.Manufacturer_Info_Supported_Port, 1)), null, null, new List<VIFId>(pd3Ids) { VIFId.Manufacturer_Info_Supported_Port });
            AddVifFieldBuilder(d, VIFId.Manufacturer_Info_PID_Port,             VIFDefsHelperFunctions.And(pd3, isEqual(VIFId.Manufacturer_Info_Supported_Port, 1)), null, null, new List<VIFId>(pd3Ids) { VIFId.Manufacturer_Info_Supported_Port });
            // Port_Battery_Powered is a parent because BatteriesValidate reads it to decide
            // whether the battery counts must sum above zero.
            AddVifFieldBuilder(d, VIFId.Num_Fixed_Batteries,                    pdPort,                     null,   null,   new List<VIFId>(pdIds) { VIFId.Port_Battery_Powered });
            AddVifFieldBuilder(d, VIFId.Num_Swappable_Battery_Slots,            pdPort,                     null,   null,   new List<VIFId>(pdIds) { VIFId.Port_Battery_Powered });
            // General PD fields of a non-eMarker PD port share the pdIds parents.
            AddVifFieldBuilder(d, VIFId.USB_Comms_Capable,                      pdPort,                     null,   null,   pdIds);
            AddVifFieldBuilder(d, VIFId.DR_Swap_To_DFP_Supported,               pdPort,                     null,   null,   pdIds);
            AddVifFieldBuilder(d, VIFId.DR_Swap_To_UFP_Supported,               pdPort,                     null,   null,   pdIds);
            AddVifFieldBuilder(d, VIFId.Unconstrained_Power,                    pdPort,                     null,   null,   pdIds);
            AddVifFieldBuilder(d, VIFId.VCONN_Swap_To_On_Supported,             pdPort,                     null,   null,   pdIds);
            AddVifFieldBuilder(d, VIFId.VCONN_Swap_To_Off_Supported,            pdPort,                     null,   null,   pdIds);
            // Together with the DFP flag below, this feeds RespondsDiscoverIdSop, which gates
            // every SOP Discover Identity field.
            AddVifFieldBuilder(d, VIFId.Responds_To_Discov_SOP_UFP,             pdPort,                     null,   null,   pdIds);
            // Its update sets the field to 1 whenever the port's USB4_DFP_Supported is 1, so that
            // flag is listed as a parent to re-run it on change.
            AddVifFieldBuilder(d, VIFId.Responds_To_Discov_SOP_DFP,             pdPort,                     RespondsDiscoverIdSopUpdate(), null, new List<VIFId>(pdIds) { VIFId.USB4_DFP_Supported });
            AddVifFieldBuilder(d, VIFId.Attempts_Discov_SOP,                    pdPort,                     null,   null,   pdIds);
            AddVifFieldBuilder(d, VIFId.Chunking_Implemented_SOP,               pd3,                        null,   null,   pd3Ids);
            AddVifFieldBuilder(d, VIFId.Unchunked_Extended_Messages_Supported,  pd3,                        null,   null,   pd3Ids);

            // USB Type-C
            var dataPortIds     = new List<VIFId>(typeCIds) { VIFId.PD_Port_Type, VIFId.USB_PD_Support, VIFId.USB_Comms_Capable, VIFId.Type_C_Port_On_Hub };
            // Sourcing VCONN also depends on the PD port type and on VCONN swap-to-on support,
            // which CaptiveOrSourcesVconnUpdate reads.
            var sourcesVconnIds = new List<VIFId>(typeCIds) { VIFId.PD_Port_Type, VIFId.VCONN_Swap_To_On_Supported };
            // Type-C behaviour fields share the typeC predicate and the connector and
            // state-machine parents.
            AddVifFieldBuilder(d, VIFId.Type_C_Implements_Try_SRC,              typeC,                      null,   null,   typeCIds);
            AddVifFieldBuilder(d, VIFId.Type_C_Implements_Try_SNK,              typeC,                      null,   null,   typeCIds);
            AddVifFieldBuilder(d, VIFId.RP_Value,                               typeC,                      null,   null,   typeCIds);
            AddVifFieldBuilder(d, VIFId.Type_C_Supports_VCONN_Powered_Accessory, typeC,                     null,   null,   typeCIds);
            AddVifFieldBuilder(d, VIFId.Type_C_Is_VCONN_Powered_Accessory,      typeC,                      null,   null,   typeCIds);
            AddVifFieldBuilder(d, VIFId.Type_C_Is_Debug_Target_SRC,             typeC,                      null,   null,   typeCIds);
            AddVifFieldBuilder(d, VIFId.Type_C_Is_Debug_Target_SNK,             typeC,                      null,   null,   typeCIds);
            // Host and device capability use dataPortIds because PdUsbDataPortUpdate presets them
            // from PD type, PD support, USB comms and hub placement.
            AddVifFieldBuilder(d, VIFId.Type_C_Can_Act_As_Host,                 typeC,                      null,   null,   dataPortIds);
            AddVifFieldBuilder(d, VIFId.Type_C_Can_Act_As_Device,               typeC,                      null,   null,   dataPortIds);
            AddVifFieldBuilder(d, VIFId.Type_C_Is_Alt_Mode_Controller,          typeC,                      null,   null,   typeCIds);
            // The adapter flag takes its value from the older Is_Alt_Mode_Device name on load.
            AddVifFieldBuilder(d, VIFId.Type_C_Is_Alt_Mode_Adapter,             typeC,                      null,   null,   typeCIds, null, VIFDefsHelperFunctions.Set(ObsoleteVIFId.Type_C_Is_Alt_Mode_Device));
            AddVifFieldBuilder(d, VIFId.Type_C_Power_Source,                    typeC,                      null,   null,   typeCIds);
            AddVifFieldBuilder(d, VIFId.Type_C_Port_On_Hub,                     typeC,                      null,   null,   typeCIds);
            AddVifFieldBuilder(d, VIFId.Type_C_Supports_Audio_Accessory,        typeC,                      null,   null,   typeCIds);
            // Parents are typeCIds plus PD port type and VCONN swap-to-on.
            AddVifFieldBuilder(d, VIFId.Type_C_Sources_VCONN,                   typeC,                      null,   null,   sourcesVconnIds);

            // USB4
            var dpTunneling     = VIFDefsHelperFunctions.And(IsUsb4Port, isEqual(VIFId.USB4_DP_Tunneling_Supported, 1));
            // DP bit rate and lane count also read the DP tunneling flag, so it joins the parents.
            var dpTunnelingIds  = new List<VIFId>(usb4Ids) { VIFId.USB4_DP_Tunneling_Supported };
            // Port-level USB4 fields are required only on a port product with USB4_Supported set
            // to 1.
            AddVifFieldBuilder(d, VIFId.USB4_Lane_0_Adapter,                    IsUsb4Port,                 null,   null,   usb4Ids);
            AddVifFieldBuilder(d, VIFId.USB4_Max_Speed,                         IsUsb4Port,                 null,   null,   usb4Ids);
            AddVifFieldBuilder(d, VIFId.USB4_DFP_Supported,                     IsUsb4Port,                 null,   null,   usb4Ids);
            AddVifFieldBuilder(d, VIFId.USB4_UFP_Supported,                     IsUsb4Port,                 null,   null,   usb4Ids);
            AddVifFieldBuilder(d, VIFId.USB4_USB3_Tunneling_Supported,          IsUsb4Port,                 null,   null,   usb4Ids);
            AddVifFieldBuilder(d, VIFId.USB4_DP_Tunneling_Supported,            IsUsb4Port,                 null,   null,   usb4Ids);
            AddVifFieldBuilder(d, VIFId.USB4_PCIe_Tunneling_Supported,          IsUsb4Port,                 null,   null,   usb4Ids);
            AddVifFieldBuilder(d, VIFId.USB4_TBT3_Compatibility_Supported,      IsUsb4Port,                 null,   null,   usb4Ids);
            AddVifFieldBuilder(d, VIFId.USB4_CL1_State_Supported,               IsUsb4Port,                 null,   null,   usb4Ids);
            AddVifFieldBuilder(d, VIFId.USB4_CL2_State_Supported,               IsUsb4Port,                 null,   null,   usb4Ids);
            AddVifFieldBuilder(d, VIFId.USB4_Num_Retimers,                      IsUsb4Port,                 null,   null,   usb4Ids);
            // Required only when the USB4 port also supports DP tunneling (1).
            AddVifFieldBuilder(d, VIFId.USB4_DP_Bit_Rate,                       dpTunneling,                null,   null,   dpTunnelingIds);
            AddVifFieldBuilder(d, VIFId.USB4_Num_DP_Lanes,                      dpTunneling,                null,   null,   dpTunnelingIds);

            // USB4 Product: counts over all ports of the product.
            var dockIds         = new List<VIFId>(usb4ProdIds) { VIFId.USB4_Dock };
            // Parent list for the product-wide UFP class fields below.
            var usb4UfpIds      = new List<VIFId> { VIFId.USB4_UFP_Supported };
            // Asked only when the product as a whole, counted over all components, forms a USB4
            // hub.
            AddVifFieldBuilder(d, VIFId.USB4_Dock,                              IsUsb4Hub,                  null,   null,   usb4ProdIds);
            // Dock-only counts are required when the product is a USB4 hub and USB4_Dock is 1.
            AddVifFieldBuilder(d, VIFId.USB4_Num_Internal_Host_Controllers,     IsUsb4Dock,                 null,   null,   dockIds);
            AddVifFieldBuilder(d, VIFId.USB4_Num_PCIe_DN_Bridges,               IsUsb4Dock,                 null,   null,   dockIds);
            // Class-support fields are required when at least one component is a USB4 UFP port.
            AddVifFieldBuilder(d, VIFId.USB4_Audio_Supported,                   Usb4HasUFP,                 null,   null,   usb4UfpIds);
            AddVifFieldBuilder(d, VIFId.USB4_HID_Supported,                     Usb4HasUFP,                 null,   null,   usb4UfpIds);
            AddVifFieldBuilder(d, VIFId.USB4_Printer_Supported,                 Usb4HasUFP,                 null,   null,   usb4UfpIds);
            AddVifFieldBuilder(d, VIFId.USB4_Mass_Storage_Supported,            Usb4HasUFP,                 null,   null,   usb4UfpIds);
            AddVifFieldBuilder(d, VIFId.USB4_Video_Supported,                   Usb4HasUFP,                 null,   null,   usb4UfpIds);
            AddVifFieldBuilder(d, VIFId.USB4_Comms_Networking_Supported,        Usb4HasUFP,                 null,   null,   usb4UfpIds);
            AddVifFieldBuilder(d, VIFId.USB4_Media_Transfer_Protocol_Supported, Usb4HasUFP,                 null,   null,   usb4UfpIds);
            AddVifFieldBuilder(d, VIFId.USB4_Smart_Card_Supported,              Usb4HasUFP,                 null,   null,   usb4UfpIds);
            AddVifFieldBuilder(d, VIFId.USB4_Still_Image_Capture_Supported,     Usb4HasUFP,                 null,   null,   usb4UfpIds);
            AddVifFieldBuilder(d, VIFId.USB4_Monitor_Device_Supported,          Usb4HasUFP,                 null,   null,   usb4UfpIds);

            // Product Power
            var gang            = VIFDefsHelperFunctions.And(CanProvidePower, isEqual(VIFId.Port_Source_Power_Type, 1));
            // Gang fields read Port_Source_Power_Type in addition to the power parents.
            var gangIds         = new List<VIFId>(powerIds) { VIFId.Port_Source_Power_Type };
            // Its on-load action converts an older total source power in watts to milliwatts
            // before the usual raw-input handling.
            AddVifFieldBuilder(d, VIFId.Product_Total_Source_Power_mW,          CanProvidePower,            null,   null,   powerIds, null, OnLoadProductTotalSourcePowerMw);
            // Asked of any port that can provide power: a Type-A or Micro-AB connector, or a SRC
            // or DRP state machine.
            AddVifFieldBuilder(d, VIFId.Port_Source_Power_Type,                 CanProvidePower,            null,   null,   powerIds);
            // Gang fields apply only when the port can provide power and its source power type is
            // 1.
            AddVifFieldBuilder(d, VIFId.Port_Source_Power_Gang,                 gang,                       null,   null,   gangIds);
            AddVifFieldBuilder(d, VIFId.Port_Source_Power_Gang_Max_Power,       gang,                       null,   null,   gangIds);

            // USB Host
            AddVifFieldBuilder(d, VIFId.Host_Supports_USB_Data,                 CanBeUsbHost,               null,   null,   new List<VIFId> { VIFId.Connector_Type, VIFId.Type_C_Can_Act_As_Host });
            // Host details need host capability and Host_Supports_USB_Data equal to 1. The speed
            // is carried over from the older host speed name on load.
            AddVifFieldBuilder(d, VIFId.Host_Speed,                             IsUsbHost,                  null,   null,   hostIds, null, VIFDefsHelperFunctions.Set(ObsoleteVIFId.Type_C_Host_Speed));
            AddVifFieldBuilder(d, VIFId.Host_Contains_Captive_Retimer,          IsUsbHost,                  null,   null,   hostIds);
            AddVifFieldBuilder(d, VIFId.Host_Truncates_DP_For_tDHPResponse,     IsUsbHost,                  null,   null,   hostIds);
            AddVifFieldBuilder(d, VIFId.Host_Gen1x1_tLinkTurnaround,            IsUsbHost,                  null,   null,   hostIds);
            AddVifFieldBuilder(d, VIFId.Host_Gen2x1_tLinkTurnaround,            IsUsbHost,                  null,   null,   hostIds);
            // Its validity check also applies the product-wide device-port count rule, so setting
            // the embedded flag can invalidate other ports' choices.
            AddVifFieldBuilder(d, VIFId.Host_Is_Embedded,                       IsUsbHost,                  null,   devicePorts, new List<VIFId>(hostIds) { VIFId.Type_C_Can_Act_As_Device });
            AddVifFieldBuilder(d, VIFId.Host_Suspend_Supported,                 IsUsbHost,                  null,   null,   hostIds);
            AddVifFieldBuilder(d, VIFId.Is_DFP_On_Hub,                          IsUsbHost,                  null,   null,   hostIds);
            // The hub port number is asked only of host ports that sit on a hub (Is_DFP_On_Hub
            // equal to 1).
            AddVifFieldBuilder(d, VIFId.Hub_Port_Number,                        VIFDefsHelperFunctions.And(IsUsbHost, isEqual(VIFId.Is_DFP_On_Hub, 1)), null, null, new List<VIFId>(hostIds) { VIFId.Is_DFP_On_Hub });

            // USB Device
            AddVifFieldBuilder(d, VIFId.Device_Supports_USB_Data,               IsUsbDevice,                null,   devicePorts, new List<VIFId>(devicePortIds) { VIFId.Host_Is_Embedded });
            // Device details need device capability and USB data support. The speed is carried
            // over from the older device speed name.
            AddVifFieldBuilder(d, VIFId.Device_Speed,                           device,                     null,   null,   deviceIds, null, VIFDefsHelperFunctions.Set(ObsoleteVIFId.Type_C_Device_Speed));
            // Device timing and retimer fields share the device predicate and deviceIds parents.
            AddVifFieldBuilder(d, VIFId.Device_Contains_Captive_Retimer,        device,                     null,   null,   deviceIds);
            AddVifFieldBuilder(d, VIFId.Device_Truncates_DP_For_tDHPResponse,   device,                     null,   null,   deviceIds);
            AddVifFieldBuilder(d, VIFId.Device_Gen1x1_tLinkTurnaround,          device,                     null,   null,   deviceIds);
            AddVifFieldBuilder(d, VIFId.Device_Gen2x1_tLinkTurnaround,          device,                     null,   null,   deviceIds);

            // Battery Charging 1.2: only a charging port has a charging port type.
            AddVifFieldBuilder(d, VIFId.BC_1_2_Charging_Port_Type,              VIFDefsHelperFunctions.IsOneOf(VIFId.BC_1_2_Support, Value.BcChargingPort, Value.BcBoth), null, null, new List<VIFId> { VIFId.BC_1_2_Support });

            // PD Source
            AddVifFieldBuilder(d, VIFId.PD_Power_As_Source,                     pdSource,                   null,   pdPowerAs(VIFId.PD_Power_As_Source), pdIds);
            AddVifFieldBuilder(d, VIFId.USB_Suspend_May_Be_Cleared,             pdSource,                   null,   null,   pdIds);
            AddVifFieldBuilder(d, VIFId.Sends_Pings,                            pdSource,                   null,   null,   pdIds);
            // Fast role swap as initial sink applies only to PD 3 sources.
            AddVifFieldBuilder(d, VIFId.FR_Swap_Type_C_Current_Capability_As_Initial_Sink, VIFDefsHelperFunctions.And(pdSource, IsPD3), null, null, pd3Ids);
            AddVifFieldBuilder(d, VIFId.Master_Port,                            pdSource,                   null,   null,   pdIds);
            // OC protection is asked of every PD source, and its value gates the OCP method and
            // the OC/UV PDO fields.
            AddVifFieldBuilder(d, VIFId.PD_OC_Protection,                       pdSource,                   null,   null,   pdIds);
            // The OCP method is asked only once OC protection is 1.
            AddVifFieldBuilder(d, VIFId.PD_OCP_Method,                          VIFDefsHelperFunctions.And(pdSource, isEqual(VIFId.PD_OC_Protection, 1)), null, null, new List<VIFId>(pdIds) { VIFId.PD_OC_Protection });
            // A dependency group later checks this count against the number of bundles in the
            // source PDO list.
            AddVifFieldBuilder(d, VIFId.Num_Src_PDOs,                           pdSource,                   null,   null,   pdIds);

            // PD Sink
            AddVifFieldBuilder(d, VIFId.PD_Power_As_Sink,                       pdSink,                     null,   pdPowerAs(VIFId.PD_Power_As_Sink), pdIds);
            // Sink-only PD fields share the pdSink predicate and pdIds parents.
            AddVifFieldBuilder(d, VIFId.No_USB_Suspend_May_Be_Set,              pdSink,                     null,   null,   pdIds);
            AddVifFieldBuilder(d, VIFId.GiveBack_May_Be_Set,                    pdSink,                     null,   null,   pdIds);
            AddVifFieldBuilder(d, VIFId.Higher_Capability_Set,                  pdSink,                     null,   null,   pdIds);
            // PD 3 sinks only; the value is carried over from the older
            // FR_Swap_Reqd_Type_C_Current name on load.
            AddVifFieldBuilder(d, VIFId.FR_Swap_Reqd_Type_C_Current_As_Initial_Source, VIFDefsHelperFunctions.And(pdSink, IsPD3), null, null, pd3Ids, null, VIFDefsHelperFunctions.Set(ObsoleteVIFId.FR_Swap_Reqd_Type_C_Current));
            // Checked by a dependency group against the size of the sink PDO list.
            AddVifFieldBuilder(d, VIFId.Num_Snk_PDOs,                           pdSink,                     null,   null,   pdIds);

            // Dual Role
            AddVifFieldBuilder(d, VIFId.Accepts_PR_Swap_As_Src,                 dualRole,                   null,   null,   pdIds);
            // Power-role swap fields apply to PD ports whose type is one of the dual-role values.
            AddVifFieldBuilder(d, VIFId.Accepts_PR_Swap_As_Snk,                 dualRole,                   null,   null,   pdIds);
            AddVifFieldBuilder(d, VIFId.Requests_PR_Swap_As_Src,                dualRole,                   null,   null,   pdIds);
            AddVifFieldBuilder(d, VIFId.Requests_PR_Swap_As_Snk,                dualRole,                   null,   null,   pdIds);
            // Fast role swap support as initial sink needs both dual role and PD 3.
            AddVifFieldBuilder(d, VIFId.FR_Swap_Supported_As_Initial_Sink,      VIFDefsHelperFunctions.And(dualRole, IsPD3), null, null, pd3Ids);

            // SOP Discover ID
            AddVifFieldBuilder(d, VIFId.XID_SOP,                                discoverId,                 null,   null,   discoverIdIds);
            // SOP identity fields require that the port responds to Discover Identity as UFP or as
            // DFP.
            AddVifFieldBuilder(d, VIFId.Data_Capable_As_USB_Host_SOP,           discoverId,                 null,   null,   discoverIdIds);
            AddVifFieldBuilder(d, VIFId.Data_Capable_As_USB_Device_SOP,         discoverId,                 null,   null,   discoverIdIds);
            // The UFP product type is asked only when the UFP response flag is 1, though its
            // parents are the shared Discover Identity list.
            AddVifFieldBuilder(d, VIFId.Product_Type_UFP_SOP,                   VIFDefsHelperFunctions.And(discoverId, isEqual(VIFId.Responds_To_Discov_SOP_UFP, 1)), null, null, discoverIdIds);
            // The DFP product type and the DFP VDO port number need the DFP response flag equal to
            // 1.
            AddVifFieldBuilder(d, VIFId.Product_Type_DFP_SOP,                   VIFDefsHelperFunctions.And(discoverId, isEqual(VIFId.Responds_To_Discov_SOP_DFP, 1)), null, null, discoverIdIds);
            AddVifFieldBuilder(d, VIFId.DFP_VDO_Port_Number,                    VIFDefsHelperFunctions.And(discoverId, isEqual(VIFId.Responds_To_Discov_SOP_DFP, 1)), null, null, discoverIdIds);
            // Modal operation gates the SOP SVID list and the SVID count fields.
            AddVifFieldBuilder(d, VIFId.Modal_Operation_Supported_SOP,          discoverId,                 null,   null,   discoverIdIds);
            AddVifFieldBuilder(d, VIFId.USB_VID_SOP,                            discoverId,                 null,   null,   discoverIdIds);
            AddVifFieldBuilder(d, VIFId.PID_SOP,                                discoverId,                 null,   null,   discoverIdIds);
            AddVifFieldBuilder(d, VIFId.bcdDevice_SOP,                          discoverId,                 null,   null,   discoverIdIds);

            // SOP Modes
            AddVifFieldBuilder(d, VIFId.SVID_Fixed_SOP,                         sopModes,                   null,   null,   sopModesIds);
            // SVID_Fixed_SOP joins the parents because the min/max dependency group reads it to
            // choose between equal and ordered bounds.
            AddVifFieldBuilder(d, VIFId.Num_SVIDs_Min_SOP,                      sopModes,                   null,   null,   new List<VIFId>(sopModesIds) { VIFId.SVID_Fixed_SOP });
            AddVifFieldBuilder(d, VIFId.Num_SVIDs_Max_SOP,                      sopModes,                   null,   null,   new List<VIFId>(sopModesIds) { VIFId.SVID_Fixed_SOP });

            // AMA
            AddVifFieldBuilder(d, VIFId.AMA_HW_Vers,                            ama,                        null,   null,   amaIds);
            // AMA fields share the ama predicate and amaIds parents.
            AddVifFieldBuilder(d, VIFId.AMA_FW_Vers,                            ama,                        null,   null,   amaIds);
            AddVifFieldBuilder(d, VIFId.AMA_VCONN_Reqd,                         ama,                        null,   null,   amaIds);
            // VCONN power is asked only when the AMA says it needs VCONN (1).
            AddVifFieldBuilder(d, VIFId.AMA_VCONN_Power,                        VIFDefsHelperFunctions.And(ama, isEqual(VIFId.AMA_VCONN_Reqd, 1)), null, null, new List<VIFId>(amaIds) { VIFId.AMA_VCONN_Reqd });
            AddVifFieldBuilder(d, VIFId.AMA_VBUS_Reqd,                          ama,                        null,   null,   amaIds);
            AddVifFieldBuilder(d, VIFId.AMA_Superspeed_Support,                 ama,                        null,   null,   amaIds);

            // Cable/eMarker: the fields a port also has are required for an eMarker port.
            var eMarkerIds      = new List<VIFId> { VIFId.PD_Port_Type };
            // Cable PD 3 fields read the revision field alone, because the cable test itself is
            // the VIF product type.
            var cablePd3Ids     = new List<VIFId> { VIFId.PD_Specification_Revision };
            // Manufacturer info VID and PID also read the supported flag.
            var cableInfoIds    = new List<VIFId> { VIFId.PD_Specification_Revision, VIFId.Manufacturer_Info_Supported };
            // Latency and retimer fields list only Product_Type as parent.
            var productTypeIds  = new List<VIFId> { VIFId.Product_Type };
            // Identity fields apply to cable products and to ports whose PD type is eMarker.
            AddVifFieldBuilder(d, VIFId.XID,                                    IsCableOrEMarker,           null,   null,   eMarkerIds);
            AddVifFieldBuilder(d, VIFId.Data_Capable_As_USB_Host,               IsCableOrEMarker,           null,   null,   eMarkerIds);
            AddVifFieldBuilder(d, VIFId.Data_Capable_As_USB_Device,             IsCableOrEMarker,           null,   null,   eMarkerIds);
            // The update narrows the Product_Type options to the eMarker type or to passive and
            // active cable; the on-load action rebuilds the latency options from the loaded type.
            AddVifFieldBuilder(d, VIFId.Product_Type,                           IsCableOrEMarker,           CableProductTypeUpdate, null, eMarkerIds, null, CableProductTypeOnLoad);
            // Cable-only fields have no parents because their sole condition is the VIF-wide
            // product type.
            AddVifFieldBuilder(d, VIFId.Modal_Operation_Supported,              IsCable,                    null,   null,   null);
            AddVifFieldBuilder(d, VIFId.USB_VID,                                IsCableOrEMarker,           null,   null,   eMarkerIds);
            AddVifFieldBuilder(d, VIFId.PID,                                    IsCableOrEMarker,           null,   null,   eMarkerIds);
            AddVifFieldBuilder(d, VIFId.bcdDevice,                              IsCableOrEMarker,           null,   null,   eMarkerIds);
            AddVifFieldBuilder(d, VIFId.Cable_HW_Vers,                          IsCable,                    null,   null,   null);
            AddVifFieldBuilder(d, VIFId.Cable_FW_Vers,                          IsCable,                    null,   null,   null);
            AddVifFieldBuilder(d, VIFId.Type_C_To_Type_A_B_C,                   IsCable,                    null,   null,   null);
            AddVifFieldBuilder(d, VIFId.Type_C_To_Type_C_Capt_Vdm_V2,           IsCable,                    null,   null,   null);
            AddVifFieldBuilder(d, VIFId.Type_C_To_Plug_Receptacle,              IsCable,                    null,   null,   null);
            // Listing Product_Type as a parent makes CableLatencyUpdate run when the cable type
            // changes, swapping the passive and active latency lists.
            AddVifFieldBuilder(d, VIFId.Cable_Latency,                          IsCable,                    CableLatencyUpdate, null, productTypeIds);
            AddVifFieldBuilder(d, VIFId.Cable_Termination_Type,                 IsCable,                    null,   null,   null);
            AddVifFieldBuilder(d, VIFId.VBUS_Through_Cable,                     IsCable,                    null,   null,   null);
            // VBUS current is asked only when VBUS passes through the cable (1).
            AddVifFieldBuilder(d, VIFId.Cable_VBUS_Current,                     VIFDefsHelperFunctions.And(IsCable, isEqual(VIFId.VBUS_Through_Cable, 1)), null, null, new List<VIFId> { VIFId.VBUS_Through_Cable });
            AddVifFieldBuilder(d, VIFId.Cable_SOP_PP_Controller,                IsCable,                    null,   null,   null);
            AddVifFieldBuilder(d, VIFId.Cable_Superspeed_Support,               IsCable,                    null,   null,   null);
            AddVifFieldBuilder(d, VIFId.Max_VBUS_Voltage_Vdm_V2,                IsCable,                    null,   null,   null);
            // No cable test here: any item whose revision field equals the PD 3 value is asked
            // this.
            AddVifFieldBuilder(d, VIFId.Manufacturer_Info_Supported,            IsPD3,                      null,   null,   cablePd3Ids);
            // VID and PID require PD 3 and Manufacturer_Info_Supported equal to 1.
            AddVifFieldBuilder(d, VIFId.Manufacturer_Info_VID,                  VIFDefsHelperFunctions.And(IsPD3, isEqual(VIFId.Manufacturer_Info_Supported, 1)), null, null, cableInfoIds);
            AddVifFieldBuilder(d, VIFId.Manufacturer_Info_PID,                  VIFDefsHelperFunctions.And(IsPD3, isEqual(VIFId.Manufacturer_Info_Supported, 1)), null, null, cableInfoIds);
            AddVifFieldBuilder(d, VIFId.Chunking_Implemented,                   IsPD3,                      null,   null,   cablePd3Ids);
            AddVifFieldBuilder(d, VIFId.Security_Msgs_Supported,                IsPD3,                      null,   null,   cablePd3Ids);

            // Cable Modes
            AddVifFieldBuilder(d, VIFId.SVID_Fixed,                             cableModes,                 null,   null,   cableModesIds);
            // Cable SVID counts read SVID_Fixed for the same min/max rule as the SOP counts.
            AddVifFieldBuilder(d, VIFId.Cable_Num_SVIDs_Min,                    cableModes,                 null,   null,   new List<VIFId>(cableModesIds) { VIFId.SVID_Fixed });
            AddVifFieldBuilder(d, VIFId.Cable_Num_SVIDs_Max,                    cableModes,                 null,   null,   new List<VIFId>(cableModesIds) { VIFId.SVID_Fixed });

            // Retimer: a re-timer product, or the re-timers of an active cable.
            AddVifFieldBuilder(d, VIFId.Retimer_Type,                           VIFDefsHelperFunctions.Or(VIFDefsHelperFunctions.VifProductTypeEqual(Value.Retimer), isEqual(VIFId.Product_Type, Value.PtActiveCable)), null, null, productTypeIds);
            // The second repeater type is asked only of active cables, while Retimer_Type also
            // covers a re-timer VIF product.
            AddVifFieldBuilder(d, VIFId.Repeater_Two_Type,                      isEqual(VIFId.Product_Type, Value.PtActiveCable), null, null, productTypeIds);

            // USB4 Router and PCIe Endpoint bundles
            var dpAdapterIds    = new List<VIFId>(usb4ProdIds) { VIFId.USB4_Router_ID, VIFId.USB4_Router_Index, VIFId.USB4_DP_Tunneling_Supported };
            // Router bundle fields have no required-when predicate.
            AddVifFieldBuilder(d, VIFId.USB4_Router_ID,                         null,                       null,   null,   null);
            AddVifFieldBuilder(d, VIFId.USB4_Silicon_VID,                       null,                       null,   null,   null);
            AddVifFieldBuilder(d, VIFId.USB4_Num_Lane_Adapters,                 null,                       null,   null,   null);
            AddVifFieldBuilder(d, VIFId.USB4_Num_USB3_DN_Adapters,              null,                       null,   null,   null);
            // The DP adapter counts name the product USB4 fields, router id and index, and DP
            // tunneling as parents, because DpAdaptersValidate counts matching UFP ports in the
            // same router.
            AddVifFieldBuilder(d, VIFId.USB4_Num_DP_IN_Adapters,                null,                       null,   null,   dpAdapterIds);
            AddVifFieldBuilder(d, VIFId.USB4_Num_DP_OUT_Adapters,               null,                       null,   null,   dpAdapterIds);
            AddVifFieldBuilder(d, VIFId.USB4_Num_PCIe_DN_Adapters,              null,                       null,   null,   null);
            AddVifFieldBuilder(d, VIFId.USB4_TBT3_Not_Supported,                null,                       null,   null,   null);
            AddVifFieldBuilder(d, VIFId.USB4_PCIe_Wake_Supported,               null,                       null,   null,   null);
            AddVifFieldBuilder(d, VIFId.USB4_USB3_Wake_Supported,               null,                       null,   null,   null);
            AddVifFieldBuilder(d, VIFId.USB4_Num_Unused_Adapters,               null,                       null,   null,   null);
            // The TBT3 VID is required only when USB4_TBT3_Not_Supported holds the TBT3-supported
            // value.
            AddVifFieldBuilder(d, VIFId.USB4_TBT3_VID,                          isEqual(VIFId.USB4_TBT3_Not_Supported, Value.Tbt3Supported), null, null, new List<VIFId> { VIFId.USB4_TBT3_Not_Supported });
            AddVifFieldBuilder(d, VIFId.USB4_PCIe_Switch_Vendor_ID,             null,                       null,   null,   null);
            AddVifFieldBuilder(d, VIFId.USB4_PCIe_Switch_Device_ID,             null,                       null,   null,   null);
            // PcieEndpointCollectionIsValid compares this count with the number of endpoint
            // bundles in the same router.
            AddVifFieldBuilder(d, VIFId.USB4_Num_PCIe_Endpoints,                null,                       null,   null,   null);
            AddVifFieldBuilder(d, VIFId.USB4_PCIe_Endpoint_Vendor_ID,           null,                       null,   null,   null);
            AddVifFieldBuilder(d, VIFId.USB4_PCIe_Endpoint_Device_ID,           null,                       null,   null,   null);
            AddVifFieldBuilder(d, VIFId.USB4_PCIe_Endpoint_Class_Code,          null,                       null,   null,   null);

            // Source PDO bundles: the supply type picks the fields (see InitSourcePdoControlSet).
            AddVifFieldBuilder(d, VIFId.Src_PDO_Supply_Type,                    null,                       null,   null,   null);
            // Peak current and fixed voltage apply only to a Fixed supply.
            AddVifFieldBuilder(d, VIFId.Src_PDO_Peak_Current,                   isEqual(VIFId.Src_PDO_Supply_Type, Value.StFixed), null, null, srcPdoIds);
            AddVifFieldBuilder(d, VIFId.Src_PDO_Voltage,                        isEqual(VIFId.Src_PDO_Supply_Type, Value.StFixed), null, null, srcPdoIds);
            // Max current applies to Fixed, Variable and PPS supplies; min and max voltage apply
            // to Battery, Variable and PPS.
            AddVifFieldBuilder(d, VIFId.Src_PDO_Max_Current,                    VIFDefsHelperFunctions.IsOneOf(VIFId.Src_PDO_Supply_Type, Value.StFixed, Value.StVariable, Value.StPps), null, null, srcPdoIds);
            AddVifFieldBuilder(d, VIFId.Src_PDO_Min_Voltage,                    VIFDefsHelperFunctions.IsOneOf(VIFId.Src_PDO_Supply_Type, Value.StBattery, Value.StVariable, Value.StPps), null, null, srcPdoIds);
            AddVifFieldBuilder(d, VIFId.Src_PDO_Max_Voltage,                    VIFDefsHelperFunctions.IsOneOf(VIFId.Src_PDO_Supply_Type, Value.StBattery, Value.StVariable, Value.StPps), null, null, srcPdoIds);
            // Max power applies only to a Battery supply.
            AddVifFieldBuilder(d, VIFId.Src_PDO_Max_Power,                      isEqual(VIFId.Src_PDO_Supply_Type, Value.StBattery), null, null, srcPdoIds);
            // OC debounce depends on the OCP settings of the port, not on the PDO's supply type.
            AddVifFieldBuilder(d, VIFId.Src_PD_OCP_OC_Debounce,                 ocp,                        null,   null,   ocpIds);
            // OcThresholdMinCalc raises the threshold's minimum to the PDO's max current, so that
            // current joins the parents.
            AddVifFieldBuilder(d, VIFId.Src_PD_OCP_OC_Threshold,                ocp,                        OcThresholdMinCalc, null, new List<VIFId>(ocpIds) { VIFId.Src_PDO_Max_Current });
            AddVifFieldBuilder(d, VIFId.Src_PD_OCP_UV_Debounce,                 uvp,                        null,   null,   ocpIds);
            AddVifFieldBuilder(d, VIFId.Src_PD_OCP_UV_Threshold_Type,           uvp,                        null,   null,   ocpIds);
            // UvThresholdValueTypeMaxCalc derives the maximum from the PDO voltage, so the voltage
            // and the threshold type join the parents.
            AddVifFieldBuilder(d, VIFId.Src_PD_OCP_UV_Threshold,                uvp,                        UvThresholdValueTypeMaxCalc, null, new List<VIFId>(ocpIds) { VIFId.Src_PDO_Voltage, VIFId.Src_PD_OCP_UV_Threshold_Type });

            // Sink PDO bundles (see InitSinkPdoControlSet).
            AddVifFieldBuilder(d, VIFId.Snk_PDO_Supply_Type,                    null,                       null,   null,   null);
            // Sink voltage applies to Fixed supplies only, operating power to Battery only.
            AddVifFieldBuilder(d, VIFId.Snk_PDO_Voltage,                        isEqual(VIFId.Snk_PDO_Supply_Type, Value.StFixed), null, null, snkPdoIds);
            // A battery sink gives operating power, while Fixed, Variable and PPS sinks give
            // operating current below.
            AddVifFieldBuilder(d, VIFId.Snk_PDO_Op_Power,                       isEqual(VIFId.Snk_PDO_Supply_Type, Value.StBattery), null, null, snkPdoIds);
            AddVifFieldBuilder(d, VIFId.Snk_PDO_Min_Voltage,                    VIFDefsHelperFunctions.IsOneOf(VIFId.Snk_PDO_Supply_Type, Value.StBattery, Value.StVariable, Value.StPps), null, null, snkPdoIds);
            AddVifFieldBuilder(d, VIFId.Snk_PDO_Max_Voltage,                    VIFDefsHelperFunctions.IsOneOf(VIFId.Snk_PDO_Supply_Type, Value.StBattery, Value.StVariable, Value.StPps), null, null, snkPdoIds);
            AddVifFieldBuilder(d, VIFId.Snk_PDO_Op_Current,                     VIFDefsHelperFunctions.IsOneOf(VIFId.Snk_PDO_Supply_Type, Value.StFixed, Value.StVariable, Value.StPps), null, null, snkPdoIds);

            // SVID and mode bundles: fixed modes have an enter flag, the others a mask and value.
            var sopFixedIds     = new List<VIFId> { VIFId.SVID_Modes_Fixed_SOP };
            // Cable mode fields read the cable SVID's fixed flag.
            var cableFixedIds   = new List<VIFId> { VIFId.SVID_Modes_Fixed };
            // SVID bundle fields themselves carry no required-when rule.
            AddVifFieldBuilder(d, VIFId.SVID_SOP,                               null,                       null,   null,   null);
            AddVifFieldBuilder(d, VIFId.SVID_Modes_Fixed_SOP,                   null,                       null,   null,   null);
            AddVifFieldBuilder(d, VIFId.SVID_Num_Modes_Min_SOP,                 null,                       null,   null,   sopFixedIds);
            AddVifFieldBuilder(d, VIFId.SVID_Num_Modes_Max_SOP,                 null,                       null,   null,   sopFixedIds);
            // The fixed flag lives in the enclosing SVID bundle, not in the mode bundle. A fixed
            // SVID (1) asks each mode for an enter flag.
            AddVifFieldBuilder(d, VIFId.SVID_Mode_Enter_SOP,                    isEqual(VIFId.SVID_Modes_Fixed_SOP, 1), null, null, sopFixedIds);
            // A non-fixed SVID (0) asks each mode for a mask and a value instead.
            AddVifFieldBuilder(d, VIFId.SVID_Mode_Recog_Mask_SOP,               isEqual(VIFId.SVID_Modes_Fixed_SOP, 0), null, null, sopFixedIds);
            AddVifFieldBuilder(d, VIFId.SVID_Mode_Recog_Value_SOP,              isEqual(VIFId.SVID_Modes_Fixed_SOP, 0), null, null, sopFixedIds);
            // Cable SVID and mode fields repeat the SOP rules with their own ids.
            AddVifFieldBuilder(d, VIFId.SVID,                                   null,                       null,   null,   null);
            AddVifFieldBuilder(d, VIFId.SVID_Modes_Fixed,                       null,                       null,   null,   null);
            AddVifFieldBuilder(d, VIFId.SVID_Num_Modes_Min,                     null,                       null,   null,   cableFixedIds);
            AddVifFieldBuilder(d, VIFId.SVID_Num_Modes_Max,                     null,                       null,   null,   cableFixedIds);
            AddVifFieldBuilder(d, VIFId.SVID_Mode_Enter,                        isEqual(VIFId.SVID_Modes_Fixed, 1), null, null, cableFixedIds);
            AddVifFieldBuilder(d, VIFId.SVID_Mode_Recog_Mask,                   isEqual(VIFId.SVID_Modes_Fixed, 0), null, null, cableFixedIds);
            AddVifFieldBuilder(d, VIFId.SVID_Mode_Recog_Value,                  isEqual(VIFId.SVID_Modes_Fixed, 0), null, null, cableFixedIds);

            // Lists
            var c               = CollectionBuilders;
            // The router list is required when any component is a USB4 port. Router id and DP IN
            // count are parents because Usb4RouterCollectionIsValid reads them.
            AddCollectionBuilder(c, BundleId.USB4RouterList,    IsUsb4Product,  null,   Usb4RouterCollectionIsValid(),  new List<VIFId>(usb4ProdIds) { VIFId.USB4_Router_ID, VIFId.USB4_Num_DP_IN_Adapters });
            // Endpoint lists sit inside routers, and their size is checked against
            // USB4_Num_PCIe_Endpoints.
            AddCollectionBuilder(c, BundleId.PCIeEndpointList,  allBundles,     null,   PcieEndpointCollectionIsValid(), new List<VIFId> { VIFId.USB4_Num_PCIe_Endpoints });
            // Source and sink PDO lists: the first PDO must be Fixed at 5000 mV, so supply type
            // and voltage are parents.
            AddCollectionBuilder(c, BundleId.SrcPdoList,        pdSource,       null,   PdoCollectionIsValid(VIFId.Src_PDO_Supply_Type, VIFId.Src_PDO_Voltage), new List<VIFId>(pdIds) { VIFId.Src_PDO_Supply_Type, VIFId.Src_PDO_Voltage });
            AddCollectionBuilder(c, BundleId.SnkPdoList,        pdSink,         null,   PdoCollectionIsValid(VIFId.Snk_PDO_Supply_Type, VIFId.Snk_PDO_Voltage), new List<VIFId>(pdIds) { VIFId.Snk_PDO_Supply_Type, VIFId.Snk_PDO_Voltage });
            // The SOP SVID list exists when SOP modes apply; the SVID values in it must be
            // distinct.
            AddCollectionBuilder(c, BundleId.SOPSVIDList,       sopModes,       null,   SvidCollectionIsValid(VIFId.SVID_SOP), new List<VIFId>(sopModesIds) { VIFId.SVID_SOP });
            // Mode lists check distinct mode ids or an entered mode, depending on the fixed flag,
            // so all four mode fields are parents.
            AddCollectionBuilder(c, BundleId.SOPSVIDModeList,   allBundles,     null,   SvidModeCollectionIsValid(VIFId.SVID_Modes_Fixed_SOP, VIFId.SVID_Mode_Enter_SOP, VIFId.SVID_Mode_Recog_Mask_SOP, VIFId.SVID_Mode_Recog_Value_SOP),
                new List<VIFId> { VIFId.SVID_Modes_Fixed_SOP, VIFId.SVID_Mode_Enter_SOP, VIFId.SVID_Mode_Recog_Mask_SOP, VIFId.SVID_Mode_Recog_Value_SOP });
            // Cable SVID and mode lists reuse the SOP validators with cable ids.
            AddCollectionBuilder(c, BundleId.CableSVIDList,     cableModes,     null,   SvidCollectionIsValid(VIFId.SVID), new List<VIFId>(cableModesIds) { VIFId.SVID });
            AddCollectionBuilder(c, BundleId.CableSVIDModeList, allBundles,     null,   SvidModeCollectionIsValid(VIFId.SVID_Modes_Fixed, VIFId.SVID_Mode_Enter, VIFId.SVID_Mode_Recog_Mask, VIFId.SVID_Mode_Recog_Value),
                new List<VIFId> { VIFId.SVID_Modes_Fixed, VIFId.SVID_Mode_Enter, VIFId.SVID_Mode_Recog_Mask, VIFId.SVID_Mode_Recog_Value });

            // Fields and lists go into one map so AncestorBuilder and UpdateAncestors can treat
            // them alike.
            foreach(var builder in VifFieldBuilders.Values)
            {
                Builders[builder.Id]    = builder;
            }

            // List builders are keyed by bundle id, so they sit beside the field builders without
            // clashing.
            foreach(var builder in CollectionBuilders.Values)
            {
                Builders[builder.Id]    = builder;
            }

            // Fields that are checked (and updated) together; each group lives in one bundle.
            var g               = DependencyGroupBuilders;
            // The leading number of Port_Label must equal DFP_VDO_Port_Number whenever the number
            // is required.
            g.Add(new DependencyGroupBuilder(new List<VIFId> { VIFId.Port_Label, VIFId.DFP_VDO_Port_Number }, null, null, null, DfpNumberValidate));
            // Host, device, USB4 DFP and USB4 UFP flags are preset and cross-checked together by
            // PdUsbDataPortUpdate and PdUsbDataPortValidate.
            g.Add(new DependencyGroupBuilder(new List<VIFId> { VIFId.Type_C_Can_Act_As_Device, VIFId.Type_C_Can_Act_As_Host, VIFId.USB4_DFP_Supported, VIFId.USB4_UFP_Supported },
                                             null, null, PdUsbDataPortUpdate, PdUsbDataPortValidate));
            // At least one battery count must be positive when the port is battery powered.
            g.Add(new DependencyGroupBuilder(new List<VIFId> { VIFId.Num_Fixed_Batteries, VIFId.Num_Swappable_Battery_Slots }, null, null, null, BatteriesValidate));
            // Try.SRC and Try.SNK may not both be YES; the update clears the other one when a
            // change makes both YES.
            g.Add(new DependencyGroupBuilder(new List<VIFId> { VIFId.Type_C_Implements_Try_SRC, VIFId.Type_C_Implements_Try_SNK }, null, null, TrySrcSnkUpdate, TrySrcSnkValidate));
            // A captive cable and sourcing VCONN may not both be YES; the update also limits each
            // one's options.
            g.Add(new DependencyGroupBuilder(new List<VIFId> { VIFId.Captive_Cable, VIFId.Type_C_Sources_VCONN }, null, null, CaptiveOrSourcesVconnUpdate, CaptiveOrSourcesVconnValidate));
            // DP IN and DP OUT counts are updated and checked together for USB4 peripherals.
            g.Add(new DependencyGroupBuilder(new List<VIFId> { VIFId.USB4_Num_DP_IN_Adapters, VIFId.USB4_Num_DP_OUT_Adapters }, null, null, DpAdaptersUpdate, DpAdaptersValidate));
            // Min must be below max for source PDO voltages, and the step size follows the supply
            // type.
            g.Add(new DependencyGroupBuilder(new List<VIFId> { VIFId.Src_PDO_Min_Voltage, VIFId.Src_PDO_Max_Voltage }, null, null,
                                             PdoMinMaxVoltageUpdate(VIFId.Src_PDO_Supply_Type, VIFId.Src_PDO_Min_Voltage, VIFId.Src_PDO_Max_Voltage),
                                             PdoMinMaxVoltageValidate(VIFId.Src_PDO_Min_Voltage, VIFId.Src_PDO_Max_Voltage)));
            g.Add(new DependencyGroupBuilder(new List<VIFId> { VIFId.Snk_PDO_Min_Voltage, VIFId.Snk_PDO_Max_Voltage }, null, null,
                                             PdoMinMaxVoltageUpdate(VIFId.Snk_PDO_Supply_Type, VIFId.Snk_PDO_Min_Voltage, VIFId.Snk_PDO_Max_Voltage),
                                             PdoMinMaxVoltageValidate(VIFId.Snk_PDO_Min_Voltage, VIFId.Snk_PDO_Max_Voltage)));
            // The second list names group members that are bundles. Here the PDO count field and
            // the source PDO list must agree in size.
            g.Add(new DependencyGroupBuilder(new List<VIFId> { VIFId.Num_Src_PDOs }, new List<BundleId> { BundleId.SrcPdoList }, null, null,
                                             FieldMatchesCollectionSize(VIFId.Num_Src_PDOs, BundleId.SrcPdoList)));
            g.Add(new DependencyGroupBuilder(new List<VIFId> { VIFId.Num_Snk_PDOs }, new List<BundleId> { BundleId.SnkPdoList }, null, null,
                                             FieldMatchesCollectionSize(VIFId.Num_Snk_PDOs, BundleId.SnkPdoList)));

            // The number of SVIDs (or modes) is bounded by its min/max pair and matches its list.
            void AddSvidModesMinMax(VIFId isFixed, VIFId min, VIFId max, BundleId list)
            {
                // Each group holds the min and max fields plus the list whose size the max must
                // match.
                g.Add(new DependencyGroupBuilder(new List<VIFId> { min, max }, new List<BundleId> { list }, null,
                                                 SvidModesMinMaxUpdateFunc(isFixed, min, max, list),
                                                 SvidModesMinMaxValidateFunc(isFixed, min, max, list)));
            }

            // Four instances: SOP SVIDs, SOP modes, cable SVIDs and cable modes.
            AddSvidModesMinMax(VIFId.SVID_Fixed_SOP,        VIFId.Num_SVIDs_Min_SOP,        VIFId.Num_SVIDs_Max_SOP,        BundleId.SOPSVIDList);
            AddSvidModesMinMax(VIFId.SVID_Modes_Fixed_SOP,  VIFId.SVID_Num_Modes_Min_SOP,   VIFId.SVID_Num_Modes_Max_SOP,   BundleId.SOPSVIDModeList);
            AddSvidModesMinMax(VIFId.SVID_Fixed,            VIFId.Cable_Num_SVIDs_Min,      VIFId.Cable_Num_SVIDs_Max,      BundleId.CableSVIDList);
            AddSvidModesMinMax(VIFId.SVID_Modes_Fixed,      VIFId.SVID_Num_Modes_Min,       VIFId.SVID_Num_Modes_Max,       BundleId.CableSVIDModeList);
        }

        /// <summary>
        /// Forwards to the tab control, which must have been assigned.
        /// </summary>
        public static string GenerateTextOutput(VIF vif, int i)
        {
            return VIFTabControl.GenerateTextOutput(vif, i);
        }

        /// <summary>
        /// Refreshes every non-null control set of the bundle; a bundle with no control sets is
        /// left alone.
        /// </summary>
        public static void UpdateControlSets(DataBundle data)
        {
            if(data.ControlSets == null)
            {
                return;
            }

            foreach(var controlSet in data.ControlSets)
            {
                if(controlSet != null)
                {
                    controlSet.UpdateDisplay();
                }
            }
        }

        /// <summary>
        /// Begins the initialization of the VIF Fields
        /// </summary>
        public static void BeginFieldDefsInit(Dictionary<VIFId, VIFField> fields)
        {
            // Errors are gathered instead of thrown at once, so one call reports every bad id.
            bool    fieldError  = false;
            string  msg         = "";

            // Ids that pass are kept even when a later one fails. For {A valid, B duplicate}, A is
            // stored, B is logged, and the final exception lists "\n  B".
            foreach(var fieldDefsKvp in fields)
            {
                try
                {
                    // A duplicate here means an earlier call already supplied this id.
                    if(TempUnorderedBaseFields.ContainsKey(fieldDefsKvp.Key))
                    {
                        throw new VIFEditDuplicateFieldException(
                            "VIF Field '" 
                            + fieldDefsKvp.Key.ToString() 
                            + "' already initialized.");
                    }

                    // Every field must have been given a builder in the static constructor.
                    if(!VifFieldBuilders.ContainsKey(fieldDefsKvp.Key))
                    {
                        throw new VIFEditNoFieldException(
                            "VIFFieldDefs.BeginFieldDefsInit: No such field: " 
                            + fieldDefsKvp.Key.ToString() 
                            + ".");
                    }

                    // Add cannot throw here because ContainsKey was checked just above.
                    TempUnorderedBaseFields.Add(fieldDefsKvp.Key, fieldDefsKvp.Value);
                }
                catch(VIFEditorException e)
                {
                    // Only VIFEditorException and its subclasses are caught; any other exception
                    // ends the loop at once.
                    fieldError = true;
                    msg += "\n  " + fieldDefsKvp.Key.ToString();
                    App.Log(e, LogLevel.Verbose, LogMsgBox.NoShow);
                }
            }

            // The single thrown exception carries the list of every failed id.
            if(fieldError)
            {
                string message  = "VIFFieldDefs.BeginFieldDefsInit: unable to add the following fields:"
                                + msg;

                App.Log(message, LogLevel.Normal, LogMsgBox.NoShow);
                throw new VIFEditorException(message);
            }
        }

        /// <summary>
        /// Safe to call more than once. It must run before any Add* helper that relies on the
        /// schema as default container.
        /// </summary>
        public static void InitRootContainerDef()
        {
            // The root container will be created if it hasn't
            // already.

            if(ComponentDataBundleSchema == null)
            {
                ComponentDataBundleSchema = new ComponentBundle();
            }
        }

        /// <summary>
        /// Before FinishFieldDefsInit the list is empty and the template is returned. With 3
        /// components and index 3, the message reads "range 0 to 2".
        /// </summary>
        public static ComponentBundle GetCurrentComponent()
        {
            if(ComponentList == null || ComponentList.Count == 0)
            {
                return ComponentDataBundleSchema;
            }

            // Only the upper bound is tested; index -1 occurs only with an empty list, which the
            // branch above already handles.
            if(ComponentIndex < ComponentList.Count)
            {
                return ComponentList[ComponentIndex];
            }

            throw new VIFEditorException(string.Format(
                "Component {0} does not exist.  Valid components are in the range 0 to {1}.",
                ComponentIndex,
                (ComponentList.Count - 1)));
        }

        /// <summary>
        /// TextOutput pads each name so its value starts after this column.
        /// </summary>
        public static int AlignValueColumn { get; } = 53;
        /// <summary>
        /// Comment column used by TextOutput, counted without the indent.
        /// </summary>
        public static int AlignCommentColumn { get; } = 100;

        /// <summary>
        /// Values read under obsolete names. UpdateFromUutDeviceType and the OnLoad* actions do
        /// nothing when their key is missing or holds -1.
        /// </summary>
        public static Dictionary<ObsoleteVIFId, ObsoleteVifFields>  ObsoleteFieldValues { get; } = new Dictionary<ObsoleteVIFId, ObsoleteVifFields>();

        /// <summary>
        /// Converts field parents, then bundle parents, to ValidatableId in that order and stores a
        /// new CollectionBuilder. Any id already in the map throws.
        /// </summary>
        private static void AddCollectionBuilder(
            Dictionary<BundleId, CollectionBuilder> dict,
            BundleId type,
            Func<ValidatableItem, ValidatableItem, DataBundle, bool> isreq,
            Action<ValidatableItem> update,
            Func<ValidatableItem, ValidatableItem, DataBundle, bool> isvalid,
            List<VIFId> fieldParents,
            List<BundleId> dataBundleParents = null,
            Action<ValidatableItem> onload = null)
        {
            // A null map throws before anything is added.
            if(dict == null)
            {
                throw new VIFEditBadArgumentsException("Null CollectionBuilders Definitions Dictionary.  Cannot add field " + type.ToString() + ".");
            }

            if(dict.ContainsKey(type))
            {
                throw new VIFEditBadArgumentsException(type.ToString() + " field has already been added to VifFieldBuilders Definitions Dictionary.");
            }

            // Field parents come before bundle parents in the final list.
            List<ValidatableId> parents = new List<ValidatableId>();
            if(fieldParents != null)
            {
                foreach(var parent in fieldParents)
                {
                    parents.Add(new ValidatableId(parent));
                }
            }

            if(dataBundleParents != null)
            {
                foreach(var parent in dataBundleParents)
                {
                    parents.Add(new ValidatableId(parent));
                }
            }

            // Indexer assignment, though duplicates are already excluded above.
            dict[type] = new CollectionBuilder(type, isreq, update, isvalid, parents, onload);
        }

        /// <summary>
        /// Same steps as AddCollectionBuilder for a single field: checks, parents converted to
        /// ValidatableId, builder stored.
        /// </summary>
        private static void AddVifFieldBuilder(
            Dictionary<VIFId, VIFFieldBuilder> dict, 
            VIFId                              id,
            Func<ValidatableItem, ValidatableItem, DataBundle, bool> isRequired,
            Action<ValidatableItem>            update,
            Func<ValidatableItem, ValidatableItem, DataBundle, bool> isValid,
            List<VIFId>                        fieldParents,
            List<BundleId> objectParents = null,
            Action<ValidatableItem> onLoad = null)
        {
            if (dict == null)
            {
                throw new VIFEditBadArgumentsException("Null VifFieldBuilders Definitions Dictionary.  Cannot add field " + id.ToString() + ".");
            }

            if (dict.ContainsKey(id))
            {
                throw new VIFEditBadArgumentsException(id.ToString() + " field has already been added to VifFieldBuilders Definitions Dictionary.");
            }

            List<ValidatableId> parents = new List<ValidatableId>();
            if(fieldParents != null )
            {
                foreach(VIFId parent in fieldParents)
                {
                    parents.Add(new ValidatableId(parent));
                }
            }

            if (objectParents != null)
            {
                foreach(BundleId parent in objectParents)
                {
                    parents.Add(new ValidatableId(parent));
                }
            }


            // The builder keeps the predicates by reference; any local lambdas they capture stay
            // alive with it.
            dict[id]                      = new VIFFieldBuilder(id, isRequired, update, isValid, parents, onLoad);
        }

        /// <summary>
        /// Walks the bundle, calling each field's on-load action and each list's own on-load, then
        /// recursing into every bundle of that list. doProductLevel picks the map: Validatables
        /// when true, Items when false.
        /// </summary>
        public static void CallOnLoadFunctions(DataBundle container, bool doProductLevel)
        {
            var validatables = doProductLevel ?
                container.Validatables :
                container.Items;
            // Each collection runs its own on-load, then recurses into every bundle, so on-load
            // actions run for nested PDOs, SVIDs and routers.
            foreach(var kvp in validatables.Keys)
            {
                // An id carries either a field or a bundle; an id with neither set is skipped.
                if(kvp.FieldId != VIFId.Unassigned)
                {
                    CallOnLoadFunction(kvp.FieldId, container);
                }
                else if(kvp.BundleId != BundleId.Unassigned)
                {
                    ((DataBundleCollection) validatables[kvp]).OnLoad();
                    // The same doProductLevel choice is passed down to every level of nesting.
                    foreach(var data in ((DataBundleCollection) validatables[kvp]).Bundles.Values)
                    {
                        CallOnLoadFunctions(data, doProductLevel);
                    }
                }
            }
        }

        public static readonly string ToolTipAddendum   = 
            "Use ComponentState.ClearChanges to notify component selection not to update.";

        /// <summary>
        /// Wraps the control set's list box and label; a later set for the same bundle type
        /// replaces it.
        /// </summary>
        internal static void AddCollectionControl(DataBundleControlSet controlSet)
        {
            CollectionControls[controlSet.BundleId]   = 
                new ControlInterfaceControlSet(
                    controlSet.ListBoxDataBundles, 
                    controlSet.LabelControlSet);
        }

        /// <summary>
        /// Finds the bundle holding a field. For USB4_PCIe_Endpoint_Vendor_ID with indexes {2, 0},
        /// it takes child 2 of the router list, then child 0 of that router's endpoint list. It
        /// returns null if a step finds no child.
        /// </summary>
        public static DataBundle GetFieldContainer(ComponentBundle component, VIFId id, List<int> indexes)
        {
            DataBundle cont = component;
            // Fields without a chain live in the component, so any indexes given for them are
            // ignored.
            if (!FieldTypes.ContainsKey(id))
            {
                return cont;
            }

            // Null or empty indexes also yield the component, even for nested fields.
            if(indexes == null || indexes.Count == 0)
            {
                return cont;
            }

            // Every bundle level needs exactly one index; a count mismatch throws.
            var types   = FieldTypes[id];
            if (types.Count != indexes.Count)
            {
                throw new VIFEditBadArgumentsException("Number of indexes does not equal number of types.");
            }

            // Each step narrows to a child bundle of the type at the same position.
            for(int i = 0; i < types.Count && cont != null; ++ i)
            {
                cont = cont.GetChildDataBundle(types[i], indexes[i]);
                if(cont == null)
                {
                    break;
                }
            }

            return cont;
        }

        /// <summary>
        /// Throws if the target map is null, already holds the id, or the id already has a
        /// component control. The last check holds even for a fresh map, so an id registered with a
        /// control cannot be created again by a populator.
        /// </summary>
        public static void CheckIfAdded(Dictionary<VIFId, VIFField> dict, VIFId id)
        {
            if(dict == null)
            {
                throw new VIFEditBadArgumentsException("Target Initialization dictionary is null.  Cannot create field " + id.ToString() + ".");
            }

            if(dict.ContainsKey(id))
            {
                throw new VIFEditBadArgumentsException(id.ToString() + " field already added to dictionary.");
            }

            // ComponentControls is static, so this check spans every call since start-up.
            if(ComponentControls.Keys.Contains(id))
            {
                throw new VIFEditBadArgumentsException(string.Format("{0} controls already added to dictionary.", id));
            }
        }

        private static void AppendToVifProductLevel(VIFField field)
        {
        }

        private static void AppendToVifProductLevel(DataBundleCollection collection)
        {
        }

        /// <summary>
        /// Control-taking overloads create the field and also register the text box and label in
        /// ComponentControls. The control-free twins only create the field.
        /// </summary>
        public static void AddFieldString(
            Dictionary<VIFId, VIFField> vifLookup,
            VIFId       id,
            bool        conditional,
            long[]      active,
            BundleId    fieldScope,
            TextBox     control,
            Label       labelControl,
            DataBundle  container = null,
            bool        hideIfNotRequired = false)
        {
            CheckIfAdded(vifLookup, id);
            // A null container falls back to the schema, which is itself null until
            // InitRootContainerDef has run.
            vifLookup[id]                = new VIFFieldString(id, conditional, active, fieldScope, container ?? ComponentDataBundleSchema, hideIfNotRequired);
            AppendToVifProductLevel(vifLookup[id]);
            ComponentControls[id]   = new ControlInterfaceEdit(control, labelControl);
        }

        /// <summary>
        /// Control-free variant used by populators for nested bundles; only the field is created.
        /// </summary>
        public static void AddFieldString(
            Dictionary<VIFId, VIFField> dict,
            VIFId       id,
            bool        componentLevel,
            long[]      allowedProductTypes,
            BundleId    bundleType,
            int         count,
            DataBundle  container = null,
            bool        hideIfNotRequired = false)
        {
            CheckIfAdded(dict, id);
            dict[id]                = new VIFFieldString(id, componentLevel, allowedProductTypes, bundleType, container ?? ComponentDataBundleSchema, hideIfNotRequired);
            AppendToVifProductLevel(dict[id]);
        }

        /// <summary>
        /// Hex field with a minimum digit count, registered with its text box.
        /// </summary>
        public static void AddFieldHexDigits(
            Dictionary<VIFId, VIFField> vifLookup,
            VIFId       id,
            bool        conditional,
            long[]      active,
            BundleId    fieldScope,
            TextBox     control,
            Label       labelControl,
            int         minimumDigits,
            DataBundle  container = null,
            bool        hideIfNotRequired = false)
        {
            CheckIfAdded(vifLookup, id);
            vifLookup[id]                = new VIFFieldHexDigits(id, conditional, active, fieldScope, minimumDigits, container ?? ComponentDataBundleSchema, hideIfNotRequired);
            AppendToVifProductLevel(vifLookup[id]);
            ComponentControls[id]   = new ControlInterfaceEdit(control, labelControl);
        }

        /// <summary>
        /// Here count is the digit count passed to the field, so the populators' 4, 6 and 8 set the
        /// number of hex digits.
        /// </summary>
        public static void AddFieldHexDigits(
            Dictionary<VIFId, VIFField> dict,
            VIFId       id,
            bool        componentLevel,
            long[]      allowedProductTypes,
            BundleId    bundleType,
            int         count,
            DataBundle  container = null,
            bool        hideIfNotRequired = false)
        {
            CheckIfAdded(dict, id);
            dict[id]                = new VIFFieldHexDigits(id, componentLevel, allowedProductTypes, bundleType, count, container ?? ComponentDataBundleSchema, hideIfNotRequired);
            AppendToVifProductLevel(dict[id]);
        }

        /// <summary>
        /// Numeric field with range, step and units, for example 0 to 20000 mV in steps of 50 for a
        /// source PDO voltage.
        /// </summary>
        public static void AddFieldNumericEdit(
            Dictionary<VIFId, VIFField> vifLookup,
            VIFId       id,
            bool        conditional,
            long[]      active,
            BundleId    fieldScope,
            TextBox     control,
            Label       labelControl,
            long        minimum,
            long        maximum,
            long        stepSize = 1L,
            string      units = "",
            DataBundle  container = null,
            bool        hideIfNotRequired = false)
        {
            CheckIfAdded(vifLookup, id);
            vifLookup[id]                = new VIFFieldEdit(id, conditional, active, fieldScope, minimum, maximum, stepSize, units, container ?? ComponentDataBundleSchema, hideIfNotRequired);
            AppendToVifProductLevel(vifLookup[id]);
            ComponentControls[id]   = new ControlInterfaceEdit(control, labelControl);
        }

        /// <summary>
        /// Control-free numeric field. The factor argument fills the same slot as stepSize in the
        /// overload above.
        /// </summary>
        public static void AddFieldNumericEdit(
            Dictionary<VIFId, VIFField> dict,
            VIFId       id,
            bool        componentLevel,
            long[]      allowedProductTypes,
            BundleId    bundleType,
            long        min,
            long        max,
            long        factor = 1L,
            string      units = "",
            DataBundle  container = null,
            bool        hideIfNotRequired = false)
        {
            CheckIfAdded(dict, id);
            dict[id]                = new VIFFieldEdit(id, componentLevel, allowedProductTypes, bundleType, min, max, factor, units, container ?? ComponentDataBundleSchema, hideIfNotRequired);
            AppendToVifProductLevel(dict[id]);
        }

        /// <summary>
        /// Drop-down field whose options map numeric values to labels; SortedList keeps them in key
        /// order.
        /// </summary>
        public static void AddFieldPulldown(
            Dictionary<VIFId, VIFField> dict,
            VIFId       id,
            bool        componentLevel,
            long[]      allowedProductTypes,
            BundleId    bundleType,
            SortedList<long, string> entries,
            DataBundle  container = null,
            bool        hideIfNotRequired = false)
        {
            CheckIfAdded(dict, id);
            dict[id]                = new VIFFieldCombo(id, componentLevel, allowedProductTypes, bundleType, entries, container ?? ComponentDataBundleSchema, hideIfNotRequired);
            AppendToVifProductLevel(dict[id]);
        }

        /// <summary>
        /// Drop-down with its combo box and label registered as the field's control.
        /// </summary>
        public static void AddFieldPulldown(
            Dictionary<VIFId, VIFField> vifLookup,
            VIFId       id,
            bool        conditional,
            long[]      active,
            BundleId    fieldScope,
            ComboBox    control,
            Label       labelControl,
            SortedList<long, string> items,
            DataBundle  container = null,
            bool        hideIfNotRequired = false)
        {
            CheckIfAdded(vifLookup, id);
            vifLookup[id]                = new VIFFieldCombo(id, conditional, active, fieldScope, items, container ?? ComponentDataBundleSchema, hideIfNotRequired);
            AppendToVifProductLevel(vifLookup[id]);
            ComponentControls[id]   = new ControlInterfaceCombo(control, labelControl);
        }

        /// <summary>
        /// Yes/No field registered with its combo box.
        /// </summary>
        public static void AddFieldYesNo(
            Dictionary<VIFId, VIFField> vifLookup,
            VIFId       id,
            bool        conditional,
            long[]      active,
            BundleId    fieldScope,
            ComboBox    control,
            Label       labelControl,
            DataBundle  container = null,
            bool        hideIfNotRequired = false)
        {
            CheckIfAdded(vifLookup, id);
            vifLookup[id]                = new VIFFieldComboYesNo(id, conditional, active, fieldScope, container ?? ComponentDataBundleSchema, hideIfNotRequired);
            AppendToVifProductLevel(vifLookup[id]);
            ComponentControls[id]   = new ControlInterfaceCombo(control, labelControl);
        }

        /// <summary>
        /// Control-free Yes/No field for nested bundles.
        /// </summary>
        public static void AddFieldYesNo(
            Dictionary<VIFId, VIFField> dict,
            VIFId       id,
            bool        componentLevel,
            long[]      allowedProductTypes,
            BundleId    bundleType,
            DataBundle  container = null,
            bool        hideIfNotRequired = false)
        {
            CheckIfAdded(dict, id);
            dict[id]                = new VIFFieldComboYesNo(id, componentLevel, allowedProductTypes, bundleType, container ?? ComponentDataBundleSchema, hideIfNotRequired);
            AppendToVifProductLevel(dict[id]);
        }

        /// <summary>
        /// Builds the component's item map from the fields given to BeginFieldDefsInit plus each
        /// control set's list. The argument is not read. The items are the same objects, not
        /// copies.
        /// </summary>
        public static Dictionary<ValidatableId, ValidatableItem> ComponentPopulator(DataBundle doNotUse)
        {
            var items   = new Dictionary<ValidatableId, ValidatableItem>();

            // Field ids become ValidatableId keys so fields and lists share one map.
            foreach(var kvp in TempUnorderedBaseFields)
            {
                items[new ValidatableId(kvp.Key)]   = kvp.Value;
            }

            // Only control sets that carry a list contribute; two sets of the same bundle type
            // leave the later one.
            if(ComponentDataBundleSchema.ControlSets != null)
            {
                foreach(var controlSet in ComponentDataBundleSchema.ControlSets)
                {
                    if(controlSet.Collection != null)
                    {
                        items[new ValidatableId(controlSet.BundleId)]   = controlSet.Collection;
                    }
                }
            }

            return items;
        }

        /// <summary>
        /// Builds fresh router fields for one router bundle, plus an empty endpoint list, each time
        /// it is called. Ranges come from the calls: router id 0 to 16, lane adapters 2 to 62.
        /// </summary>
        public static Dictionary<ValidatableId, ValidatableItem> Usb4RouterPopulator(DataBundle container)
        {
            var fields  = new Dictionary<VIFId, VIFField>();

            // The false flag and {0L} go into the field's conditional and active slots; the scope
            // is the router list.
            AddFieldNumericEdit(fields, VIFId.USB4_Router_ID,               false, new long[] { 0L }, BundleId.USB4RouterList, 0L, 16L, 1L, "", container);
            AddFieldHexDigits(  fields, VIFId.USB4_Silicon_VID,             false, new long[] { 0L }, BundleId.USB4RouterList, 4, container);
            AddFieldNumericEdit(fields, VIFId.USB4_Num_Lane_Adapters,       false, new long[] { 0L }, BundleId.USB4RouterList, 2L, 62L, 1L, "", container);
            AddFieldNumericEdit(fields, VIFId.USB4_Num_USB3_DN_Adapters,    false, new long[] { 0L }, BundleId.USB4RouterList, 1L, 63L, 1L, "", container);
            AddFieldNumericEdit(fields, VIFId.USB4_Num_DP_IN_Adapters,      false, new long[] { 0L }, BundleId.USB4RouterList, 0L, 63L, 1L, "", container);
            AddFieldNumericEdit(fields, VIFId.USB4_Num_DP_OUT_Adapters,     false, new long[] { 0L }, BundleId.USB4RouterList, 0L, 63L, 1L, "", container);
            AddFieldNumericEdit(fields, VIFId.USB4_Num_PCIe_DN_Adapters,    false, new long[] { 0L }, BundleId.USB4RouterList, 0L, 63L, 1L, "", container);
            // Option 0 is TBT3 compatible and 1 is not, matching the labels below.
            AddFieldPulldown(   fields, VIFId.USB4_TBT3_Not_Supported,      false, new long[] { 0L }, BundleId.USB4RouterList,
                new SortedList<long, string>
                {
                    { 0L, "TBT3 Compatible" },
                    { 1L, "Not TBT3-Compatible" }
                },
                container);
            AddFieldYesNo(      fields, VIFId.USB4_PCIe_Wake_Supported,     false, new long[] { 0L }, BundleId.USB4RouterList, container);
            AddFieldYesNo(      fields, VIFId.USB4_USB3_Wake_Supported,     false, new long[] { 0L }, BundleId.USB4RouterList, container);
            AddFieldNumericEdit(fields, VIFId.USB4_Num_Unused_Adapters,     false, new long[] { 0L }, BundleId.USB4RouterList, 0L, 63L, 1L, "", container);
            AddFieldHexDigits(  fields, VIFId.USB4_TBT3_VID,                false, new long[] { 0L }, BundleId.USB4RouterList, 4, container);
            AddFieldHexDigits(  fields, VIFId.USB4_PCIe_Switch_Vendor_ID,   false, new long[] { 0L }, BundleId.USB4RouterList, 4, container);
            AddFieldHexDigits(  fields, VIFId.USB4_PCIe_Switch_Device_ID,   false, new long[] { 0L }, BundleId.USB4RouterList, 4, container);
            AddFieldNumericEdit(fields, VIFId.USB4_Num_PCIe_Endpoints,      false, new long[] { 0L }, BundleId.USB4RouterList, 0L, 64L, 1L, "", container);

            var items   = new Dictionary<ValidatableId, ValidatableItem>();
            foreach(var kvp in fields)
            {
                items[new ValidatableId(kvp.Key)]   = kvp.Value;
            }

            // Every router owns its own endpoint list, scoped to the router list.
            items[new ValidatableId(BundleId.PCIeEndpointList)] =
                new DataBundleCollection(BundleId.PCIeEndpointList, false, new long[] { 0L }, BundleId.USB4RouterList, container);

            return items;
        }

        /// <summary>
        /// Endpoint fields of one bundle: vendor and device id with 4 hex digits each.
        /// </summary>
        public static Dictionary<ValidatableId, ValidatableItem> PcieEndpointPopulator(DataBundle container)
        {
            var fields  = new Dictionary<VIFId, VIFField>();

            AddFieldHexDigits(fields, VIFId.USB4_PCIe_Endpoint_Vendor_ID,   false, new long[] { 0L }, BundleId.PCIeEndpointList, 4, container);
            AddFieldHexDigits(fields, VIFId.USB4_PCIe_Endpoint_Device_ID,   false, new long[] { 0L }, BundleId.PCIeEndpointList, 4, container);
            // The class code takes 6 hex digits.
            AddFieldHexDigits(fields, VIFId.USB4_PCIe_Endpoint_Class_Code,  false, new long[] { 0L }, BundleId.PCIeEndpointList, 6, container);

            var items   = new Dictionary<ValidatableId, ValidatableItem>();
            foreach(var kvp in fields)
            {
                items[new ValidatableId(kvp.Key)]   = kvp.Value;
            }

            return items;
        }

        /// <summary>
        /// Source PDO fields, all conditional and hidden when not required, so the supply type
        /// decides which of them show.
        /// </summary>
        public static Dictionary<ValidatableId, ValidatableItem> SourcePdoPopulator(DataBundle container)
        {
            var fields  = new Dictionary<VIFId, VIFField>();

            // Keys 0 to 3 carry the labels Fixed, Battery, Variable and PPS.
            AddFieldPulldown(   fields, VIFId.Src_PDO_Supply_Type,          true, new long[] { 0L }, BundleId.SrcPdoList,
                new SortedList<long, string>
                {
                    { 0L, "Fixed" },
                    { 1L, "Battery" },
                    { 2L, "Variable" },
                    { 3L, "PPS" }
                },
                container, true);
            AddFieldPulldown(   fields, VIFId.Src_PDO_Peak_Current,         true, new long[] { 0L }, BundleId.SrcPdoList,
                new SortedList<long, string>
                {
                    { 0L, "100% IOC" },
                    { 1L, "130% IOC" },
                    { 2L, "150% IOC" },
                    { 3L, "200% IOC" }
                },
                container, true);
            // Voltage is capped at 20000 mV, while min and max reach 21000 mV. The step of 50 is
            // changed by SetVoltageFactor for PPS supplies.
            AddFieldNumericEdit(fields, VIFId.Src_PDO_Voltage,              true, new long[] { 0L }, BundleId.SrcPdoList, 0L, 20000L,  50L,  "mV",   container, true);
            AddFieldNumericEdit(fields, VIFId.Src_PDO_Max_Power,            true, new long[] { 0L }, BundleId.SrcPdoList, 0L, 100000L, 250L, "mW",   container, true);
            AddFieldNumericEdit(fields, VIFId.Src_PDO_Min_Voltage,          true, new long[] { 0L }, BundleId.SrcPdoList, 0L, 21000L,  50L,  "mV",   container, true);
            AddFieldNumericEdit(fields, VIFId.Src_PDO_Max_Voltage,          true, new long[] { 0L }, BundleId.SrcPdoList, 0L, 21000L,  50L,  "mV",   container, true);
            AddFieldNumericEdit(fields, VIFId.Src_PDO_Max_Current,          true, new long[] { 0L }, BundleId.SrcPdoList, 0L, 5000L,   10L,  "mA",   container, true);
            AddFieldNumericEdit(fields, VIFId.Src_PD_OCP_OC_Debounce,       true, new long[] { 0L }, BundleId.SrcPdoList, 0L, 1000L,   1L,   "msec", container, true);
            AddFieldNumericEdit(fields, VIFId.Src_PD_OCP_OC_Threshold,      true, new long[] { 0L }, BundleId.SrcPdoList, 0L, 10000L,  10L,  "mA",   container, true);
            AddFieldNumericEdit(fields, VIFId.Src_PD_OCP_UV_Debounce,       true, new long[] { 0L }, BundleId.SrcPdoList, 0L, 1000L,   1L,   "msec", container, true);
            AddFieldPulldown(   fields, VIFId.Src_PD_OCP_UV_Threshold_Type, true, new long[] { 0L }, BundleId.SrcPdoList,
                new SortedList<long, string>
                {
                    { 0L, "Value" },
                    { 1L, "Percentage" }
                },
                container, true);
            // The range 0 to 0 is a starting value; UvThresholdValueTypeMaxCalc resets the maximum
            // from the PDO voltage on update.
            AddFieldNumericEdit(fields, VIFId.Src_PD_OCP_UV_Threshold,      true, new long[] { 0L }, BundleId.SrcPdoList, 0L, 0L,      1L,   "",     container, true);

            var items   = new Dictionary<ValidatableId, ValidatableItem>();
            foreach(var kvp in fields)
            {
                items[new ValidatableId(kvp.Key)]   = kvp.Value;
            }

            return items;
        }

        /// <summary>
        /// Sink PDO fields follow the same pattern with the sink ids.
        /// </summary>
        public static Dictionary<ValidatableId, ValidatableItem> SinkPdoPopulator(DataBundle container)
        {
            var fields  = new Dictionary<VIFId, VIFField>();

            AddFieldPulldown(   fields, VIFId.Snk_PDO_Supply_Type,  true, new long[] { 0L }, BundleId.SnkPdoList,
                new SortedList<long, string>
                {
                    { 0L, "Fixed" },
                    { 1L, "Battery" },
                    { 2L, "Variable" },
                    { 3L, "PPS" }
                },
                container, true);
            AddFieldNumericEdit(fields, VIFId.Snk_PDO_Voltage,      true, new long[] { 0L }, BundleId.SnkPdoList, 0L, 20000L,  50L,  "mV", container, true);
            AddFieldNumericEdit(fields, VIFId.Snk_PDO_Op_Power,     true, new long[] { 0L }, BundleId.SnkPdoList, 0L, 100000L, 250L, "mW", container, true);
            AddFieldNumericEdit(fields, VIFId.Snk_PDO_Min_Voltage,  true, new long[] { 0L }, BundleId.SnkPdoList, 0L, 21000L,  50L,  "mV", container, true);
            AddFieldNumericEdit(fields, VIFId.Snk_PDO_Max_Voltage,  true, new long[] { 0L }, BundleId.SnkPdoList, 0L, 21000L,  50L,  "mV", container, true);
            // Operating current is limited to 0 to 5000 mA in steps of 10.
            AddFieldNumericEdit(fields, VIFId.Snk_PDO_Op_Current,   true, new long[] { 0L }, BundleId.SnkPdoList, 0L, 5000L,   10L,  "mA", container, true);

            var items   = new Dictionary<ValidatableId, ValidatableItem>();
            foreach(var kvp in fields)
            {
                items[new ValidatableId(kvp.Key)]   = kvp.Value;
            }

            return items;
        }

        /// <summary>
        /// One SOP SVID bundle: the SVID, its fixed flag, the mode counts, and a nested mode list.
        /// </summary>
        public static Dictionary<ValidatableId, ValidatableItem> SopSvidPopulator(DataBundle container)
        {
            var fields  = new Dictionary<VIFId, VIFField>();

            // SOP populators pass {0L} in the active slot where the cable populators pass {1L}.
            AddFieldHexDigits(  fields, VIFId.SVID_SOP,                 true, new long[] { 0L }, BundleId.SOPSVIDList, 4, container);
            AddFieldYesNo(      fields, VIFId.SVID_Modes_Fixed_SOP,     true, new long[] { 0L }, BundleId.SOPSVIDList, container);
            AddFieldNumericEdit(fields, VIFId.SVID_Num_Modes_Min_SOP,   true, new long[] { 0L }, BundleId.SOPSVIDList, 1L, 6L, 1L, "", container);
            AddFieldNumericEdit(fields, VIFId.SVID_Num_Modes_Max_SOP,   true, new long[] { 0L }, BundleId.SOPSVIDList, 1L, 6L, 1L, "", container);

            var items   = new Dictionary<ValidatableId, ValidatableItem>();
            foreach(var kvp in fields)
            {
                items[new ValidatableId(kvp.Key)]   = kvp.Value;
            }

            // Each SVID owns its own mode list, scoped to the SOP SVID list.
            items[new ValidatableId(BundleId.SOPSVIDModeList)]  =
                new DataBundleCollection(BundleId.SOPSVIDModeList, true, new long[] { 0L }, BundleId.SOPSVIDList, container);

            return items;
        }

        /// <summary>
        /// Mode fields are hidden when not required, since the fixed flag decides between enter and
        /// mask/value.
        /// </summary>
        public static Dictionary<ValidatableId, ValidatableItem> SopSvidModePopulator(DataBundle container)
        {
            var fields  = new Dictionary<VIFId, VIFField>();

            AddFieldYesNo(      fields, VIFId.SVID_Mode_Enter_SOP,          true, new long[] { 0L }, BundleId.SOPSVIDModeList, container, true);
            AddFieldHexDigits(  fields, VIFId.SVID_Mode_Recog_Mask_SOP,     true, new long[] { 0L }, BundleId.SOPSVIDModeList, 8, container, true);
            AddFieldHexDigits(  fields, VIFId.SVID_Mode_Recog_Value_SOP,    true, new long[] { 0L }, BundleId.SOPSVIDModeList, 8, container, true);

            var items   = new Dictionary<ValidatableId, ValidatableItem>();
            foreach(var kvp in fields)
            {
                items[new ValidatableId(kvp.Key)]   = kvp.Value;
            }

            return items;
        }

        /// <summary>
        /// Cable SVID bundle, mirroring the SOP version with cable ids and {1L}.
        /// </summary>
        public static Dictionary<ValidatableId, ValidatableItem> CableSvidPopulator(DataBundle container)
        {
            var fields  = new Dictionary<VIFId, VIFField>();

            // SVIDs take 4 hex digits, mode masks and values 8.
            AddFieldHexDigits(  fields, VIFId.SVID,                 true, new long[] { 1L }, BundleId.CableSVIDList, 4, container);
            AddFieldYesNo(      fields, VIFId.SVID_Modes_Fixed,     true, new long[] { 1L }, BundleId.CableSVIDList, container);
            AddFieldNumericEdit(fields, VIFId.SVID_Num_Modes_Min,   true, new long[] { 1L }, BundleId.CableSVIDList, 1L, 6L, 1L, "", container);
            AddFieldNumericEdit(fields, VIFId.SVID_Num_Modes_Max,   true, new long[] { 1L }, BundleId.CableSVIDList, 1L, 6L, 1L, "", container);

            var items   = new Dictionary<ValidatableId, ValidatableItem>();
            foreach(var kvp in fields)
            {
                items[new ValidatableId(kvp.Key)]   = kvp.Value;
            }

            items[new ValidatableId(BundleId.CableSVIDModeList)]    =
                new DataBundleCollection(BundleId.CableSVIDModeList, true, new long[] { 1L }, BundleId.CableSVIDList, container);

            return items;
        }

        /// <summary>
        /// Cable mode fields, mirroring the SOP mode populator.
        /// </summary>
        public static Dictionary<ValidatableId, ValidatableItem> CableSvidModePopulator(DataBundle container)
        {
            var fields  = new Dictionary<VIFId, VIFField>();

            AddFieldYesNo(      fields, VIFId.SVID_Mode_Enter,          true, new long[] { 1L }, BundleId.CableSVIDModeList, container, true);
            AddFieldHexDigits(  fields, VIFId.SVID_Mode_Recog_Mask,     true, new long[] { 1L }, BundleId.CableSVIDModeList, 8, container, true);
            AddFieldHexDigits(  fields, VIFId.SVID_Mode_Recog_Value,    true, new long[] { 1L }, BundleId.CableSVIDModeList, 8, container, true);

            var items   = new Dictionary<ValidatableId, ValidatableItem>();
            foreach(var kvp in fields)
            {
                items[new ValidatableId(kvp.Key)]   = kvp.Value;
            }

            return items;
        }

        /// <summary>
        /// Looks the field up in the container and runs its on-load action.
        /// </summary>
        public static void CallOnLoadFunction(VIFId id, DataBundle container)
        {
            container.Field(id).OnLoad();
        }

        /// <summary>
        /// Finishes the initialization of the VIF Fields
        /// </summary>
        public static void FinishFieldDefsInit()
        {
            // Collects any failure first, then throws once, so nothing below runs after an error
            // and ComponentList stays empty.
            VIFEditorException error    = null;

            try
            {
                // Any exception from building the graph is wrapped, with the original kept as its
                // inner exception.
                AncestorBuilder = new AncestorBuilder(Builders, DependencyGroupBuilders);
            }
            catch(Exception e)
            {
                error   = new VIFEditorException("Field Dependency Failure", e);
            }

            if(error == null)
            {
                // A graph that builds but reports itself invalid also fails.
                if(AncestorBuilder == null || !AncestorBuilder.IsValid)
                {
                    error   = new VIFEditorException("Unable to generate full ancestor list for all validatable items.");
                }
            }

            if(error != null)
            {
                throw error;
            }

            // The schema receives its items only after the graph exists.
            ComponentDataBundleSchema.AddValidatableItems();
            // The first component is a full copy of the schema; later ones come from
            // MakeNewComponent with CopyLevel.ComponentCopy.
            ComponentList.Add((ComponentBundle) ComponentDataBundleSchema.MakeCopy(CopyLevel.AllCopy, false));
            // Selects component 0, which needs VIFTabControl set beforehand.
            SwitchToComponent(0);
        }

        /// <summary>
        /// Copies the schema and sets its owner. The result is not added to ComponentList here.
        /// </summary>
        public static ComponentBundle MakeNewComponent(VIF vif)
        {
            var component       = (ComponentBundle) ComponentDataBundleSchema.MakeCopy(CopyLevel.ComponentCopy, false);
            component.OwnerVif  = vif;
            return component;
        }

        /// <summary>
        /// Searches the given items first, then each parent bundle's Validatables, nearest first. A
        /// mode bundle asking for SVID_Modes_Fixed_SOP finds it one level up in its SVID bundle. It
        /// throws when the search reaches the top without a match.
        /// </summary>
        public static ValidatableItem FindInHeirarchy(
            ValidatableId                                   id,
            SortedList<ValidatableId, ValidatableItem>      items,
            DataBundle                                      parentBundle)
        {
            if(items.ContainsKey(id))
            {
                return items[id];
            }

            // The loop ends at the top bundle, whose Parent is null.
            while(parentBundle != null)
            {
                if(parentBundle.Validatables.ContainsKey(id))
                {
                    return parentBundle.Validatables[id];
                }

                parentBundle    = parentBundle.Parent;
            }

            throw new VIFEditBadArgumentsException("Couldn't find field " + id.ToString() + ".");
        }

        /// <summary>
        /// Lists each dependency group of the items once, in item order.
        /// </summary>
        private static List<DependencyGroup> GetDependencyGroupsFromValidatableItems(SortedList<ValidatableId, ValidatableItem> items)
        {
            var groups  = new List<DependencyGroup>();

            foreach(var item in items.Values)
            {
                if(item.DependencyGroup != null && !groups.Contains(item.DependencyGroup))
                {
                    groups.Add(item.DependencyGroup);
                }
            }

            return groups;
        }

        /// <summary>
        /// Returns false at the first failure. It validates required groups as a side effect, so it
        /// updates diagnostics.
        /// </summary>
        public static bool ValidatableItemsAreValid(SortedList<ValidatableId, ValidatableItem> items)
        {
            foreach(var kvp in items)
            {
                // Grouped items are skipped here; the group pass below judges them.
                if(kvp.Value.DependencyGroup == null
                    && kvp.Value.IsRequired(false)
                    && !kvp.Value.IsValid())
                {
                    return false;
                }
            }

            // A group is checked only when it is required as a whole.
            foreach(var group in GetDependencyGroupsFromValidatableItems(items))
            {
                if(group.IsRequired())
                {
                    // Validate refreshes the member flags read just below.
                    group.Validate();

                    foreach(var id in group.GetIds())
                    {
                        if(items.ContainsKey(id)
                            && group.ItemIsRequired(id)
                            && !group.ItemIsValid(id))
                        {
                            return false;
                        }
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Gives each builder its ancestors, then initializes the matching item from it. Builders
        /// are shared, so the ancestors stored on a builder serve every bundle. The parentBundle
        /// argument is not read.
        /// </summary>
        public static void UpdateAncestors(Dictionary<ValidatableId, ValidatableItem> items, DataBundle parentBundle)
        {
            foreach(var id in Builders.Keys)
            {
                if(items.ContainsKey(id))
                {
                    // Ancestors are stored before Initialize, so the item sees them during setup.
                    Builders[id].Ancestors  = AncestorBuilder.GetAncestors(id);
                    items[id].Initialize(Builders[id]);
                }
            }
        }

        public static ValidatableItem GetItem(VIFId id, DataBundle container)
        {
            return GetItem(new ValidatableId(id), container);
        }

        public static ValidatableItem GetItem(BundleId id, DataBundle container)
        {
            return GetItem(new ValidatableId(id), container);
        }

        /// <summary>
        /// With no container it searches the selected component, so ComponentIndex must be valid.
        /// </summary>
        public static ValidatableItem GetItem(ValidatableId id, DataBundle container)
        {
            if(container == null)
            {
                // Null means the current component.
                container = ComponentList[ComponentIndex];
            }

            return FindInHeirarchy(id, container.Validatables, container);
        }

        /// <summary>
        /// True only while the one-argument ValidateDataBundle runs. It is static, so it affects
        /// every bundle validated during that call.
        /// </summary>
        private static bool CompleteValidation { get; set; }

        /// <summary>
        /// Runs a complete pass in which every item is updated, using the bundle's first key as
        /// trigger. The bundle needs at least one item, since Keys[0] on an empty SortedList
        /// throws.
        /// </summary>
        public static void ValidateDataBundle(DataBundle data)
        {
           if(data == null)
            {
                throw new VIFEditBadArgumentsException("Null Data Bundle: cannot validate.");
            }
            CompleteValidation = true;
            try
            {
                // The finally clause resets the flag even when validation throws.
                ValidateDataBundle(data.Validatables.Keys[0], data);
            }
            finally
            {
                CompleteValidation = false;
            }
        }

        /// <summary>
        /// Marks which items to update, runs their updates, validates the required ones, then
        /// refreshes tab visibility. A nested call on a bundle already being validated returns at
        /// once.
        /// </summary>
        public static void ValidateDataBundle(ValidatableId trigger, DataBundle data)
        {
            if (data == null)
            {
                throw new VIFEditBadArgumentsException("Null Data Bundle: cannot validate.");
            }

            // Guards against re-entry when an update action triggers validation of the same
            // bundle.
            if(data.CurrentlyValidating)
            {
                return;
            }
            data.CurrentlyValidating = true;
 
            try
            {
                // Need to do two loops, to prevent an
                // interdependent field from updating
                // in the middle of the process, due
                // to an invoked update routine

                foreach(var validatable in data.Validatables.Values)
                {
                    if(CompleteValidation)
                    {
                        validatable.HasBeenUpdated  = false;
                    }
                    else
                    {
                        // An item descends from the trigger if the trigger lies among its
                        // ancestors. With trigger Connector_Type, Captive_Cable (parent
                        // Connector_Type) is marked for update, while Port_Label is left out.
                        bool isDescendant    = validatable.IsDescendantOf(trigger);

                        // Do not update descendant fields
                        validatable.HasBeenUpdated  = !isDescendant;

                        // A grouped item that does not descend from the trigger is still updated
                        // when the trigger belongs to its group.
                        if(validatable.DependencyGroup != null
                            && !isDescendant)
                        {
                            // Writing false marks the item to update; it is true when the trigger
                            // is outside the group.
                            validatable.HasBeenUpdated  = !validatable.DependencyGroup.HasItem(trigger);
                        }
                    }

                    // Every item starts unvalidated, whatever its update mark.
                    validatable.HasBeenValidated    = false; 
                }

                // Call the "Update" action predicate for each
                // field.  Don't call if the field's
                // "HasBeenUpdated" flag is set to true
                // by the above loop.
                foreach(var validatable in data.Validatables.Values)
                {
                    if(!validatable.HasBeenUpdated)
                    {
                        // An ungrouped item's update is told whether the item is required.
                        if(validatable.DependencyGroup == null)
                        {
                            validatable.Update(validatable.IsRequired(false));
                        }
                        else if(validatable.DependencyGroup.IsRequired())
                        {
                            // The group update receives the trigger, so it can leave the
                            // triggering field alone.
                            validatable.DependencyGroup.Update(trigger);
                        }
                    }
                }

                // According to the validation order of fields
                // within this DataBundle, update all of the
                // validation strings.  Ignore fields not
                // needing to be validated ("IsRequired" == false).

                foreach(var validatable in data.Validatables.Values)
                {
                    // Send in a flag to ignore the "opt_m"-type
                    // of required

                    if(validatable.IsRequired(false)
                        && !validatable.HasBeenValidated)
                    {
                        // Items run in sorted key order; a group validates all its members
                        // together.
                        if(validatable.DependencyGroup == null)
                        {
                            validatable.Validate();
                        }
                        else
                        {
                            validatable.DependencyGroup.Validate();
                        }
                    }
                }

                // Tab visibility is refreshed only for the VIF the application is showing.
                if(data.VIF == App.VIF)
                {
                    foreach(VIFTabItem tab in VIFTabControl.VIFTabItems)
                    {
                        tab.Show(tab.IsRequired(ComponentIndex));
                    }
                        
                }
            }
            finally
            {
                // Tooltips are refreshed and flags cleared even if a pass threw, ready for the
                // next run.
                foreach (var validatable in data.Validatables.Values)
                {
                    validatable.UpdateToolTip();
                    validatable.HasBeenUpdated      = false;
                    validatable.HasBeenValidated    = false;
                }

                // Allow re-entry even if an exception occurs.
                data.CurrentlyValidating = false;
                
            }

        }

        /// <summary>
        /// Returns the field or, after logging, null. A null container means the selected
        /// component.
        /// </summary>
        private static VIFField FindFieldById(VIFId id, DataBundle container = null)
        {
            VIFField field;

            if(container == null)
            {
                container = ComponentList[ComponentIndex];
            }

            // A key that exists but holds null is treated as missing.
            if (container.TryGetValue(id, out field))
            {
                if (field != null)
                {
                    return field;
                }
            }

            App.Log("Couldn't find field: " + id.ToString() + ".", LogLevel.Normal, LogMsgBox.NoShow);
            return null;
        }

        /// <summary>
        /// Returns false only when the field is missing; a successful lookup returns true whatever
        /// ParseInput makes of the value.
        /// </summary>
        public static bool ParseInputField(
            FileType        fileType,
            VIFId           id,
            string          value,
            DataBundle      container)
        {
            VIFField field = FindFieldById(id, container);
            if (field == null)
            {
                return false;
            }
            // The file type is passed through so the field can parse the format it came from.
            field.ParseInput(fileType, value);
            return true;
        }

        /// <summary>
        /// Requires the leading number of Port_Label to equal DFP_VDO_Port_Number. A label "3 Left"
        /// with number 3 matches; a label "USB" has no leading digits and never matches; when the
        /// number is not required the pair passes.
        /// </summary>
        static bool DfpNumberValidate(DependencyGroup group)
        {
            var portLabel       = (VIFFieldString)  group.Container.Field(VIFId.Port_Label);
            var port            = (VIFFieldNumeric) group.Container.Field(VIFId.DFP_VDO_Port_Number);
            
            // Port number may be blank (when it's not required)
            // In that case, we'll just let the port label validate on its own.
            bool matches = !port.IsRequired(false);
            // matches starts false when the number is required, so it turns true only through a
            // successful parse.
            if(port.IsRequired(false))
            {
                var portNum         = port.NumericValue;

                // Surrounding spaces are dropped before the digits are read.
                string label        = portLabel.StringValue.Trim();

                // Peel off the leading digits of the label...
                string leadingDigits = label;
                // A label made only of digits never breaks the loop, so the whole label is parsed.
                for(int i = 0; i < label.Length; ++ i)
                {
                    if(!char.IsDigit(label[i]))
                    {
                        leadingDigits = label.Substring(0, i);
                        break;
                    }
                }

                long labelNumber;
                // An empty digit string fails TryParse, leaving matches false.
                if(Int64.TryParse(leadingDigits, out labelNumber))
                {
                    matches = labelNumber == portNum;
                }
            }

            // Only required fields receive a flag and a diagnostic.
            if(portLabel.IsRequired(false))
            {
                group.ItemIsValid(portLabel.Id, portLabel.IsValid() && matches);
            }
            if(port.IsRequired(false))
            {
                group.ItemIsValid(port.Id, port.IsValid() && matches);
            }

            // Reads back both flags, including one not set in this call.
            bool   isValid = group.ItemIsValid(portLabel.Id)
                            && group.ItemIsValid(port.Id);

            // Each field's message names itself first and its partner second.
            var format              = "{0} must take the same value as {1}";
            if(portLabel.IsRequired(false))
            {
                portLabel.AddDiagnosticMessage(format, matches, false, false, portLabel, port);
            }
            if(port.IsRequired(false))
            {
                port.AddDiagnosticMessage(format, matches, false, false, port, portLabel);
            }

            return isValid;
        }

        /// <summary>
        /// Presets host and device capability from PD, state machine, comms and USB4 settings, but
        /// only when another field triggered the update, so a direct edit of either flag is never
        /// overwritten.
        /// </summary>
        static void PdUsbDataPortUpdate(ValidatableId trigger, DependencyGroup group)
        {
            var deviceCapable   = (VIFFieldNumeric) group.GetValidatableItem(VIFId.Type_C_Can_Act_As_Device);
            var hostCapable     = (VIFFieldNumeric) group.GetValidatableItem(VIFId.Type_C_Can_Act_As_Host);

            var inUsb4Product   = (VIFFieldNumeric) group.Container.Field(VIFId.USB4_DFP_Supported);
            var canDoDrd        = (VIFFieldNumeric) group.Container.Field(VIFId.USB4_DFP_Supported);

            // Device presets in listed order: an eMarker gives 1; no PD with a SRC state machine
            // gives 0; no USB comms gives 0; a USB4 DFP not on a hub gives 1.
            var setDevice       = 
                VIFDefsHelperFunctions.SetIf(
                    deviceCapable,
                    new List<ConditionalUpdate<long>>
                    {
                        new ConditionalUpdate<long>(
                            VIFDefsHelperFunctions.IsEqual(VIFId.PD_Port_Type, Value.PdEMarker),
                            1),
                        new ConditionalUpdate<long>(
                            VIFDefsHelperFunctions.And(
                                VIFDefsHelperFunctions.Unequal(VIFId.USB_PD_Support, 1),
                                VIFDefsHelperFunctions.IsEqual(VIFId.Type_C_State_Machine, Value.SmSRC)),
                            0),
                        new ConditionalUpdate<long>(
                            VIFDefsHelperFunctions.IsEqual(VIFId.USB_Comms_Capable, 0),
                            0),
                        new ConditionalUpdate<long>(
                            VIFDefsHelperFunctions.And(
                                VIFDefsHelperFunctions.IsEqual(VIFId.Type_C_Port_On_Hub, 0),
                                VIFDefsHelperFunctions.IsEqual(VIFId.USB4_DFP_Supported, 1)),
                            1)
                    });

            // Host presets: an eMarker gives 0; no PD with a SNK state machine gives 0; no USB
            // comms gives 0.
            var setHost         = 
                VIFDefsHelperFunctions.SetIf(
                    hostCapable,
                    new List<ConditionalUpdate<long>>
                    {
                        new ConditionalUpdate<long>(
                            VIFDefsHelperFunctions.IsEqual(VIFId.PD_Port_Type, Value.PdEMarker),
                            0),
                        new ConditionalUpdate<long>(
                            VIFDefsHelperFunctions.And(
                                VIFDefsHelperFunctions.Unequal(VIFId.USB_PD_Support, 1),
                                VIFDefsHelperFunctions.IsEqual(VIFId.Type_C_State_Machine, Value.SmSNK)),
                            0),
                        new ConditionalUpdate<long>(
                            VIFDefsHelperFunctions.IsEqual(VIFId.USB_Comms_Capable, 0),
                            0)
                    });
            
            // Skipped when the trigger is one of the two capability fields.
            if (trigger.FieldId != VIFId.Type_C_Can_Act_As_Device
                && trigger.FieldId != VIFId.Type_C_Can_Act_As_Host)
            {
                // Only a required field receives its preset.
                if (group.ItemIsRequired(new ValidatableId(VIFId.Type_C_Can_Act_As_Device)))
                {
                    setDevice(group.GetValidatableItem(VIFId.Type_C_Can_Act_As_Device));
                }

                if (group.ItemIsRequired(new ValidatableId(VIFId.Type_C_Can_Act_As_Host)))
                {
                    setHost(group.GetValidatableItem(VIFId.Type_C_Can_Act_As_Host));
                }
            }
        }

        /// <summary>
        /// For port products only, cross-checks host, device, USB4 DFP and USB4 UFP. Each flag
        /// starts true and turns false when a rule fails, and the results are then combined per
        /// field. Diagnostics are attached only to required fields.
        /// </summary>
        static bool PdUsbDataPortValidate(DependencyGroup group)
        {
            // Cable and other products pass this group unchecked.
            if(group.Container.VIF.VIF_Product_Type != Value.PortProduct)
            {
                return true;
            }

            var commsCapable        = (VIFFieldNumeric) group.Container.Field(VIFId.USB_Comms_Capable);
            var pdSupport           = (VIFFieldNumeric) group.Container.Field(VIFId.USB_PD_Support);

            var inUsb4Product       = (VIFFieldNumeric) group.Container.Field(VIFId.USB4_Supported);

            var deviceCapable       = (VIFFieldNumeric) group.GetValidatableItem(VIFId.Type_C_Can_Act_As_Device);
            var hostCapable         = (VIFFieldNumeric) group.GetValidatableItem(VIFId.Type_C_Can_Act_As_Host);
            var dfpSupported        = (VIFFieldNumeric) group.Container.Field(VIFId.USB4_DFP_Supported);
            var ufpSupported        = (VIFFieldNumeric) group.Container.Field(VIFId.USB4_UFP_Supported);

            // Requirement and basic validity are read once, before any flag changes.
            var deviceIsRequired    = deviceCapable.IsRequired(false);
            var hostIsRequired      = hostCapable.IsRequired(false);
            var dfpIsRequired       = dfpSupported.IsRequired(false);
            var ufpIsRequired       = ufpSupported.IsRequired(false);

            // Basic validity covers the field's own range and format; the cross rules are added to
            // it.
            var deviceInitiallyValid = deviceCapable.IsValid();
            var hostInitiallyValid   = hostCapable.IsValid();
            var dfpInitiallyValid    = dfpSupported.IsValid();
            var ufpInitiallyValid    = ufpSupported.IsValid();

            // Initialize all to true;  anything which breaks will flip to false.
            var deviceIsValid           = true;
            var hostIsValid             = true;
            var atLeastOneDrd           = true;

            var legacyString            = string.Empty;
            var deviceHostString        = string.Empty;

            // Comms YES needs host or device YES; comms NO needs both NO; any other value skips
            // both rules.
            if(commsCapable.NumericValue == 1)
            {
                // The doubled braces survive Format as {0} and {1}, which AddDiagnosticMessage
                // later fills with field names.
                legacyString  = string.Format(
                    "When {0} is set to YES, at least one of {{0}} and {{1}} shall be set to YES.",
                    commsCapable.Id);

                // Each side passes if either flag is YES, so one bad pair marks both required
                // fields.
                if(deviceIsRequired)
                {
                    deviceIsValid   =      deviceCapable.NumericValue == 1
                                        || hostCapable.NumericValue == 1;
                }

                if(hostIsRequired)
                {
                    hostIsValid     =      hostCapable.NumericValue == 1
                                        || deviceCapable.NumericValue == 1;
                }

                // The message names the host field because the product-wide rule counts ports
                // whose host flag is NO.
                deviceHostString  = string.Format(
                    "At most one USB Data Port can have {{0}} set to NO.");

                // Counted across the product: at most one port may have comms YES and host NO. The
                // predicate is built and at once applied to the host field.
                atLeastOneDrd   = VIFDefsHelperFunctions.DataBundleCountLessThan(
                   VIFDefsHelperFunctions.And(
                       VIFDefsHelperFunctions.IsEqual(VIFId.USB_Comms_Capable, 1),
                       VIFDefsHelperFunctions.IsEqual(VIFId.Type_C_Can_Act_As_Host, 0)),
                    2L, 1L, BundleId.Unassigned, false, null)(hostCapable, null, hostCapable.Container);
            }
            else if(commsCapable.NumericValue == 0)
            {
                // With comms NO, a YES on either required flag fails that flag.
                legacyString  = string.Format(
                    "When {0} is set to NO, then neither of {{0}} and {{1}} may be set to YES.",
                    commsCapable.Id);

                if(deviceIsRequired)
                {
                    deviceIsValid   = deviceCapable.NumericValue == 0;
                }

                if(hostIsRequired)
                {
                    hostIsValid     = hostCapable.NumericValue == 0;
                }
            }

            // Initialize flags to true.  Any that break will eventually flip to false.
            var dfpIsValid             = true;
            var ufpIsValid             = true;
            var atLeastOneUsb4DRD      = true;
            var usb4ProductIsValid     = true;

            var usb4String              = string.Empty;
            var usb4DfpUfpString        = string.Empty;
            var usb4GoodProductString   = string.Empty;

            // USB4 rules apply only to a port whose USB4_Supported is 1.
            if(inUsb4Product.NumericValue == 1)
            {
                // At least one of USB4 DFP and UFP must be YES.
                usb4String  = string.Format(
                    "When {0} is set to YES, at least one of {{0}} and {{1}} shall be set to YES.",
                    inUsb4Product.Id);

                if(dfpIsRequired)
                {
                    dfpIsValid   =      dfpSupported.NumericValue == 1
                                        || ufpSupported.NumericValue == 1;
                }

                if(ufpIsRequired)
                {
                    ufpIsValid     =      ufpSupported.NumericValue == 1
                                        || dfpSupported.NumericValue == 1;
                }

                usb4DfpUfpString  = string.Format(
                    "At most one USB4 Port can have {{0}} set to NO.");

                // At most one USB4 port in the product may have DFP set to NO.
                atLeastOneUsb4DRD   = VIFDefsHelperFunctions.DataBundleCountLessThan(
                   VIFDefsHelperFunctions.And(
                       VIFDefsHelperFunctions.IsEqual(VIFId.USB4_Supported, 1),
                       VIFDefsHelperFunctions.IsEqual(VIFId.USB4_DFP_Supported, 0)),
                    2L, 1L, BundleId.Unassigned, false, null)(dfpSupported, null, dfpSupported.Container);

                // The product as a whole must be a USB4 peripheral, hub or host, as defined by the
                // predicates at the end of the class.
                usb4GoodProductString   = "A USB4 Product must be a Peripheral (one USB4 UFP), "
                                        + "a Hub (one USB4 UFP, one or more USB4 DFPs), "
                                        + "or a Host (one or more USB4 DFPs or USB4 DRDs).";

                // Evaluated with the USB4 field of this port and its container.
                usb4ProductIsValid  = IsUsb4GoodProduct(
                        inUsb4Product, null, inUsb4Product.Container);

            }

            // Formatted once per word: the YES form reads "When {0} is set to YES, {1} should also
            // be set to YES."
            var legacyUsb4String        = "When {{0}} is set to {0}, {{1}} should also be set to {0}.";
            var legacyUsb4YesString     = string.Format(legacyUsb4String, "YES");
            var legacyUsb4NoString      = string.Format(legacyUsb4String, "NO");

            var deviceUfpIsValid        = true;
            var ufpDeviceIsValid        = true;

            var deviceUfpString         = string.Empty;
            var ufpDeviceString         = string.Empty;

            if (   commsCapable.NumericValue == 1
                && inUsb4Product.NumericValue == 1
                && deviceInitiallyValid && ufpInitiallyValid)
            {
                // Fails only for device NO with UFP YES. Device 0 and UFP 1 mark both the required
                // UFP and device fields invalid.
                bool deviceMatchesUfp = deviceCapable.NumericValue != 0 || ufpSupported.NumericValue != 1;

                ufpDeviceString = legacyUsb4NoString;
                if(ufpIsRequired)
                {
                    ufpDeviceIsValid = deviceMatchesUfp;
                }

                deviceUfpString = legacyUsb4YesString;
                if(deviceIsRequired)
                {
                    deviceUfpIsValid = deviceMatchesUfp;
                }
            }

            var hostDfpIsValid          = true;
            var dfpHostIsValid          = true;

            var hostDfpString           = string.Empty;
            var dfpHostString           = string.Empty;

            if (   commsCapable.NumericValue == 1
                && inUsb4Product.NumericValue == 1
                && hostInitiallyValid && dfpInitiallyValid)
            {
                // Fails only for host NO with DFP YES, the same pairing on the host side.
                bool hostMatchesDfp = hostCapable.NumericValue != 0 || dfpSupported.NumericValue != 1;

                dfpHostString   = legacyUsb4NoString;
                if(dfpIsRequired)
                {
                    dfpHostIsValid = hostMatchesDfp;
                }

                hostDfpString   = legacyUsb4YesString;
                if(hostIsRequired)
                {
                    hostDfpIsValid = hostMatchesDfp;
                }
            }

            // Now marry up all the variables...

            if(deviceIsRequired)
            {
                // Each field's final flag is its basic validity ANDed with every rule that
                // concerns it.
                group.ItemIsValid(deviceCapable.Id, deviceInitiallyValid && deviceIsValid && deviceUfpIsValid && atLeastOneDrd);
            }

            if(hostIsRequired)
            {
                group.ItemIsValid(hostCapable.Id, hostInitiallyValid && hostIsValid && hostDfpIsValid && atLeastOneDrd);
            }

            if(dfpIsRequired)
            {
                group.ItemIsValid(dfpSupported.Id, dfpInitiallyValid && dfpIsValid && dfpHostIsValid && atLeastOneUsb4DRD && usb4ProductIsValid);
            }

            if(ufpIsRequired)
            {
                group.ItemIsValid(ufpSupported.Id, ufpInitiallyValid && ufpIsValid && ufpDeviceIsValid && atLeastOneUsb4DRD && usb4ProductIsValid);
            }

            // All four flags are read back, including those of fields not required here.
            var isValid =   group.ItemIsValid(deviceCapable.Id)
                            && group.ItemIsValid(hostCapable.Id)
                            && group.ItemIsValid(dfpSupported.Id)
                            && group.ItemIsValid(ufpSupported.Id);


            // Messages are added only for rules that applied, that is, when their text was set.
            if(!string.IsNullOrEmpty(legacyString))
            {
                if(deviceIsRequired)
                {
                    deviceCapable.AddDiagnosticMessage(
                        legacyString,
                        deviceIsValid,
                        false,
                        false,
                        deviceCapable, hostCapable);
                }
                
                if(hostIsRequired)
                {
                    hostCapable.AddDiagnosticMessage(
                        legacyString,
                        hostIsValid,
                        false,
                        false,
                        hostCapable, deviceCapable);
                }
            }

            // Both fields carry the product-wide message, each naming the host field.
            if(!string.IsNullOrEmpty(deviceHostString))
            {
                if(deviceIsRequired)
                {
                    deviceCapable.AddDiagnosticMessage(
                        deviceHostString,
                        atLeastOneDrd,
                        false,
                        false,
                        hostCapable);
                }
                
                if(hostIsRequired)
                {
                    hostCapable.AddDiagnosticMessage(
                        deviceHostString,
                        atLeastOneDrd,
                        false,
                        false,
                        hostCapable);
                }
            }

            // The product-shape message goes on the USB4 fields only.
            if(!string.IsNullOrEmpty(usb4GoodProductString))
            {
                if(dfpIsRequired)
                {
                    dfpSupported.AddDiagnosticMessage(
                        usb4GoodProductString,
                        usb4ProductIsValid,
                        false,
                        false);
                }
                
                if(ufpIsRequired)
                {
                    ufpSupported.AddDiagnosticMessage(
                        usb4GoodProductString,
                        usb4ProductIsValid,
                        false,
                        false);
                }
            }

            if(!string.IsNullOrEmpty(usb4String))
            {
                if(dfpIsRequired)
                {
                    dfpSupported.AddDiagnosticMessage(
                        usb4String,
                        dfpIsValid,
                        false,
                        false,
                        dfpSupported, ufpSupported);
                }
                
                if(ufpIsRequired)
                {
                    ufpSupported.AddDiagnosticMessage(
                        usb4String,
                        ufpIsValid,
                        false,
                        false,
                        ufpSupported, dfpSupported);
                }
            }

            if(!string.IsNullOrEmpty(usb4DfpUfpString))
            {
                if(ufpIsRequired)
                {
                    ufpSupported.AddDiagnosticMessage(
                        usb4DfpUfpString,
                        atLeastOneUsb4DRD,
                        false,
                        false,
                        dfpSupported);
                }
                
                if(dfpIsRequired)
                {
                    dfpSupported.AddDiagnosticMessage(
                        usb4DfpUfpString,
                        atLeastOneUsb4DRD,
                        false,
                        false,
                        dfpSupported);
                }
            }

            // The pairing messages name the other field first, then the field itself.
            if(!string.IsNullOrEmpty(ufpDeviceString))
            {
                if(ufpIsRequired)
                {
                    ufpSupported.AddDiagnosticMessage(
                        ufpDeviceString,
                        ufpDeviceIsValid,
                        false,
                        false,
                        deviceCapable, ufpSupported);
                }
            }

            if(!string.IsNullOrEmpty(deviceUfpString))
            {
                if(deviceIsRequired)
                {
                    deviceCapable.AddDiagnosticMessage(
                        deviceUfpString,
                        deviceUfpIsValid,
                        false,
                        false,
                        ufpSupported, deviceCapable);
                }
            }

            if(!string.IsNullOrEmpty(dfpHostString))
            {
                if(dfpIsRequired)
                {
                    dfpSupported.AddDiagnosticMessage(
                        dfpHostString,
                        dfpHostIsValid,
                        false,
                        false,
                        hostCapable, dfpSupported);
                }
            }

            if(!string.IsNullOrEmpty(hostDfpString))
            {
                if(hostIsRequired)
                {
                    hostCapable.AddDiagnosticMessage(
                        hostDfpString,
                        hostDfpIsValid,
                        false,
                        false,
                        dfpSupported, hostCapable);
                }
            }

            return isValid;
        }

        /// <summary>
        /// Holds the min and max fields of one PDO voltage pair; BothHaveValues and OnlyOneHasValue
        /// take it by ref.
        /// </summary>
        private struct MinMaxFields
        {
            public VIFFieldEdit min;
            public VIFFieldEdit max;
        }

        /// <summary>
        /// When Port_Battery_Powered is YES, the fixed count or the swappable count must be above
        /// 0; -1 counts as no value. Fixed 0 with swappable 2 passes both; fixed -1 with swappable
        /// 0 fails both.
        /// </summary>
        static bool BatteriesValidate(DependencyGroup group)
        {
            var fixedBatteries      = (VIFFieldEdit) group.GetValidatableItem(VIFId.Num_Fixed_Batteries);
            var swappableBatteries  = (VIFFieldEdit) group.GetValidatableItem(VIFId.Num_Swappable_Battery_Slots);
            var battPowered         = (VIFFieldComboYesNo) group.Container.Field(VIFId.Port_Battery_Powered);

            var ok                  = true;
            var diagnosticFormat    = string.Empty;

            bool fixedValid         = fixedBatteries.IsValid();
            bool swappableValid     = swappableBatteries.IsValid();
            bool fixedRange         = true;
            bool swappableRange     = true;

            // With battery power not YES, the range flags stay true and the message text stays
            // empty.
            if(battPowered.NumericValue == 1)
            {
                diagnosticFormat    = string.Format("When {0} is set to YES, then the sum of {{0}} and {{1}} shall be greater than 0.",
                                        battPowered.Id);

                // The two range flags are the same test with the operands swapped, so the two
                // fields always pass or fail together.
                fixedRange          = (    fixedBatteries.NumericValue     != -1
                                        && fixedBatteries.NumericValue     > 0L)
                                    || (   swappableBatteries.NumericValue != -1
                                        && swappableBatteries.NumericValue > 0L);

                swappableRange      = (   swappableBatteries.NumericValue  != -1
                                       && swappableBatteries.NumericValue  > 0L)
                                    || (    fixedBatteries.NumericValue    != -1
                                        && fixedBatteries.NumericValue     > 0L);
            }

            // Only required fields get a group flag.
            if(fixedBatteries.IsRequired(false))
            {
                group.ItemIsValid(fixedBatteries.Id, fixedValid && fixedRange);
            }

            if(swappableBatteries.IsRequired(false))
            {
                group.ItemIsValid(swappableBatteries.Id, swappableValid && swappableRange);
            }

            // The result reads both flags back from the group.
            ok                      = group.ItemIsValid(fixedBatteries.Id) 
                                    && group.ItemIsValid(swappableBatteries.Id);

            if(fixedBatteries.IsRequired(false))
            {
                fixedBatteries.AddDiagnosticMessage(diagnosticFormat, fixedRange, false, false, fixedBatteries, swappableBatteries);
            }

            if(swappableBatteries.IsRequired(false))
            {
                swappableBatteries.AddDiagnosticMessage(diagnosticFormat, swappableRange, false, false, swappableBatteries, fixedBatteries);
            }

            return ok;
        }

        /// <summary>
        /// Try.SRC and Try.SNK both YES marks each required field invalid with the same message.
        /// </summary>
        static bool TrySrcSnkValidate(DependencyGroup group)
        {
            var trySrc          = (VIFFieldNumeric) group.GetValidatableItem(VIFId.Type_C_Implements_Try_SRC);
            var trySnk          = (VIFFieldNumeric) group.GetValidatableItem(VIFId.Type_C_Implements_Try_SNK);

            var srcSnkFormat    = "{0} and {1} cannot both be set to YES.";
            
            var srcValid        = trySrc.IsValid();
            var snkValid        = trySnk.IsValid();
            // True unless both are 1; validSnk repeats the same test.
            bool validSrc       = trySrc.NumericValue != 1 || trySnk.NumericValue != 1;
            bool validSnk       = trySrc.NumericValue != 1 || trySnk.NumericValue != 1;

            if(trySrc.IsRequired(false))
            {
                group.ItemIsValid(trySrc.Id, srcValid && validSrc);
            }

            if(trySnk.IsRequired(false))
            {
                group.ItemIsValid(trySnk.Id, snkValid && validSnk);
            }
             
            bool srcSnkValid   = group.ItemIsValid(trySnk.Id)
                                       && group.ItemIsValid(trySrc.Id);
            
            if(trySrc.IsRequired(false))
            {
                trySrc.AddDiagnosticMessage(srcSnkFormat, validSrc, false, false, trySrc, trySnk);
            }

            if(trySnk.IsRequired(false))
            {
                trySnk.AddDiagnosticMessage(srcSnkFormat, validSnk, false, false, trySnk, trySrc);
            }

            return srcSnkValid;
        }

        /// <summary>
        /// When the triggering field is Try.SRC or Try.SNK and is now YES while the other is also
        /// YES, the other is set to 0. Setting Try.SRC to 1 with Try.SNK at 1 leaves Try.SNK at 0.
        /// </summary>
        static void TrySrcSnkUpdate(ValidatableId trigger, DependencyGroup group)
        {
            var trySrc              = (VIFFieldNumeric) group.GetValidatableItem(VIFId.Type_C_Implements_Try_SRC);
            var trySnk              = (VIFFieldNumeric) group.GetValidatableItem(VIFId.Type_C_Implements_Try_SNK);

            VIFFieldNumeric source  = null;
            // A trigger from outside the group leaves source null, and nothing changes.
            if(group.HasItem(trigger))
            {
                source  = (VIFFieldNumeric) group.GetValidatableItem(trigger);
            }
            
            VIFFieldNumeric update  = null;

            // The comparison is by reference with the group's own items.
            if(source == trySrc)
            {
                update  = trySnk;
            }else if(source == trySnk)
            {
                update  = trySrc;
            }
            
            // Both must already read 1, so the other field is cleared only on a real conflict.
            if(source != null && update != null && source.NumericValue == 1 && update.NumericValue == 1)
            {
                update.NumericValue = 0;
            }
        }

        /// <summary>
        /// All of the fields in the collection with these fieldId's shall have unique corresponding values.
        /// </summary>
        static Func<ValidatableItem, ValidatableItem, DataBundle, bool> SvidCollectionIsValid(VIFId svid)
        {
            // Counts, for every bundle, how many bundles share its SVID string, which is quadratic
            // in list size. Values "FF01", "FF01", "8087" fail. The comparison is exact string
            // equality, so two empty SVIDs also count as equal.
            return
                delegate(ValidatableItem validatable, ValidatableItem caller, DataBundle doNotUse)
                {
                    var dataBundles         = (DataBundleCollection) validatable;

                    // For each datum within the bundle, find the number of entries
                    // with the same value for the validating ID.
                    // && validate the entire collection at the same time,
                    // to make sure any state-change within the validation is reflected
                    // in the final diagnostic output.

                    var valid       = true;

                    // The loop does not stop early; it only clears the flag.
                    foreach(var item in dataBundles.Bundles)
                    {
                        var svidField = (VIFFieldString) item.Value.Field(svid);

                        // Each bundle counts itself, so a count above 1 means a repeat.
                        var sumEqual =  dataBundles.Bundles.Values.Count(
                            obj =>
                            ((VIFFieldString) obj.Field(svid)).StringValue == svidField.StringValue);

                        if(sumEqual > 1)
                        {
                            valid   = false;
                        }
                    }

                    // With no caller, only the result is returned and no message is added.
                    if(caller != null)
                    {
                        caller.AddDiagnosticMessage("No two SVIDs may have the same value for {0}.", valid, false, false, svid);
                    }
                    return valid;
                };
        }

        /// <summary>
        /// Renders one non-fixed mode as text. Mask "" with value "0000000F" gives "mask: --------,
        /// value: 0x0000000F (mode ID: ---------).".
        /// </summary>
        public static string MakeNonFixedModeStringContent(VIFFieldString mask, VIFFieldString value)
        {
            // An empty string is shown as dashes; any other value gets a "0x" prefix.
            string maskStr          = string.IsNullOrEmpty(mask.StringValue) ?
                                      "--------" :
                                      "0x" + mask.StringValue;
            string valueStr         = string.IsNullOrEmpty(value.StringValue) ?
                                      "--------" :
                                      "0x" + value.StringValue;
            string resultStr        = "---------";

            // The combined id is shown only when both parts are present.
            if( !string.IsNullOrEmpty(mask.StringValue)
                && !string.IsNullOrEmpty(value.StringValue))
            {
                // X8 writes the result as eight upper-case hex digits, padded with zeros.
                resultStr   = string.Format("0x{0:X8}",
                                VIFDefsHelperFunctions.HexStringAnd(mask, value));
            }

            // The text ends with a full stop after the closing parenthesis.
            return "mask: " + maskStr + ", value: " + valueStr
                            + " (mode ID: " + resultStr + ").";
        }

        /// <summary>
        /// An empty list passes. Otherwise the bundle at InitialBundleNumber must have a Fixed
        /// supply type and a voltage of exactly 5000 mV.
        /// </summary>
        static Func<ValidatableItem, ValidatableItem, DataBundle, bool> PdoCollectionIsValid(VIFId supplyTypeId, VIFId voltageId)
        {
            return
                delegate(ValidatableItem validatable, ValidatableItem caller, DataBundle doNotUse)
                {
                    var dataBundles         = (DataBundleCollection) validatable;

                    // No PDOs means there is nothing to check.
                    if(dataBundles.Bundles.Count == 0)
                    {
                        return true;
                    }

                    // The first PDO is found by its bundle number, not by position.
                    DataBundle pdo1         = dataBundles.Bundles[dataBundles.InitialBundleNumber];

                    var sourceSupplyType    = (VIFFieldNumeric) pdo1.Field(supplyTypeId);
                    var voltage             = (VIFFieldNumeric) pdo1.Field(voltageId);

                    // The two conditions are reported as separate messages.
                    bool typeIfFixed        = sourceSupplyType.NumericValue == Value.StFixed;
                    bool typeIfFive         = voltage.NumericValue          == 5000L;

                    bool ok                 = typeIfFixed && typeIfFive;

                    // Both messages are added, each with its own pass flag.
                    if(caller != null)
                    {
                        caller.AddDiagnosticMessage("In the first PDO, {0} shall be set to \"Fixed\".", typeIfFixed, false, false, sourceSupplyType);
                        caller.AddDiagnosticMessage("In the first PDO, {0} shall be set to {1} mV.", typeIfFive, false, false, voltage, 5000L);
                    }

                    return ok;
                };
        }

        /// <summary>
        /// Checks a mode list against its SVID's fixed flag. Not fixed: every mode's mask/value
        /// combination must be present and unique. Fixed: at least one mode must have enter set to
        /// YES. Any other flag value fails with an empty message.
        /// </summary>
        static Func<ValidatableItem, ValidatableItem, DataBundle, bool> SvidModeCollectionIsValid(
            VIFId isFixedId, VIFId entryId, VIFId maskId, VIFId valueId)
        {
            return
                delegate(ValidatableItem validatable, ValidatableItem caller, DataBundle doNotUse)
                {
                    var dataBundles         = (DataBundleCollection) validatable;
                    // The fixed flag is found by searching upward from the list's container, the
                    // SVID bundle.
                    var isFixed             = (VIFFieldCombo) GetItem(isFixedId, dataBundles.Container);

                    bool valid              = false;
                    string format           = string.Empty;

                    // An empty list with the flag at 0 passes, since the loop never clears valid.
                    if(isFixed.NumericValue == 0L)
                    {
                        valid   = true;

                        // Each mode counts how many modes share its id, itself included.
                        foreach(var item in dataBundles.Bundles)
                        {
                            var maskField   = (VIFFieldString) item.Value.Field(maskId);
                            var valueField  = (VIFFieldString) item.Value.Field(valueId);

                            // Exactly one match is required, so a repeat gives 2 and a mode whose
                            // id cannot be formed gives 0.
                            var sumEqual    = dataBundles.Bundles.Values.Count(
                                obj =>
                                {
                                    // A negative result marks a missing part and never matches.
                                    long modeId     = VIFDefsHelperFunctions.HexStringAnd(maskField, valueField);
                                    long otherId    = VIFDefsHelperFunctions.HexStringAnd(
                                                        (VIFFieldString) obj.Field(maskId),
                                                        (VIFFieldString) obj.Field(valueId));

                                    // Two modes whose ids cannot be formed are not counted as
                                    // equal.
                                    return modeId >= 0L && otherId >= 0L && modeId == otherId;
                                });

                            // Any count other than 1 fails the list.
                            if(sumEqual != 1)
                            {
                                valid   = false;
                            }

                            format  = string.Format(
                                "No two mode IDs shall have the same value.  The mode ID is calculated by taking the boolean OR of {0} and {1}.",
                                new ValidatableId(maskId).IdString(),
                                new ValidatableId(valueId));
                        }
                    }
                    else if(isFixed.NumericValue == 1L)
                    {
                        // An empty list with the flag at 1 fails, since no mode has enter set to
                        // 1.
                        valid   = dataBundles.Bundles.Values.Count(
                                    obj => ((VIFFieldNumeric) obj.Field(entryId)).NumericValue == 1L) > 0;

                        format  = string.Format(
                                    "In at least one mode, {0} shall be set to YES.",
                                    new ValidatableId(entryId).FullIdString());
                    }

                    // A single message, whichever branch ran.
                    if(caller != null)
                    {
                        caller.AddDiagnosticMessage(format, valid, false, false);
                    }

                    return valid;
                };
        }

        /// <summary>
        /// A USB4 router list needs at least one router and unique router ids, and for a USB4 host
        /// at least one router with a DP IN adapter count above 0.
        /// </summary>
        static Func<ValidatableItem, ValidatableItem, DataBundle, bool> Usb4RouterCollectionIsValid()
        {
            return
                delegate(ValidatableItem validatable, ValidatableItem caller, DataBundle doNotUse)
                {
                    var routers         = ((DataBundleCollection) validatable).Bundles.Values;

                    // With no routers, hostHasDpIn stays false, so two messages fail.
                    bool hasRouters     = routers.Count > 0;
                    bool uniqueIds      = true;
                    bool hostHasDpIn    = false;

                    if(hasRouters)
                    {
                        // Stops at the first duplicate id, which also ends the DP IN search.
                        foreach(var router in routers)
                        {
                            var routerId    = (VIFFieldNumeric) router.Validatables[new ValidatableId(VIFId.USB4_Router_ID)];

                            // Each router counts itself, so a count above 1 means a duplicate.
                            var sumEqual    = routers.Count(
                                obj => ((VIFFieldNumeric) obj.Field(VIFId.USB4_Router_ID)).NumericValue == routerId.NumericValue);

                            if(sumEqual > 1)
                            {
                                uniqueIds   = false;
                                break;
                            }

                            // Once a DP IN router is found, the remaining routers only have their
                            // ids checked.
                            if(!hostHasDpIn)
                            {
                                // The host test runs on the list itself, with the container
                                // argument passed through.
                                if(IsUsb4Host(validatable, null, doNotUse))
                                {
                                    var dpIn    = (VIFFieldNumeric) router.Validatables[new ValidatableId(VIFId.USB4_Num_DP_IN_Adapters)];

                                    // The count must be required, non-empty and above 0.
                                    if(dpIn.IsRequired(false) && !dpIn.IsEmpty() && dpIn.NumericValue > 0L)
                                    {
                                        hostHasDpIn = true;
                                    }
                                }
                                else
                                {
                                    // Products that are not USB4 hosts pass this rule at the first
                                    // router.
                                    hostHasDpIn = true;
                                }
                            }
                        }
                    }

                    if(caller != null)
                    {
                        caller.AddDiagnosticMessage("A USB4™ Product shall have one or more Routers.", hasRouters, false, false);
                        caller.AddDiagnosticMessage("No two USB4™ Routers may have the same value for {0}.", uniqueIds, false, false, VIFId.USB4_Router_ID);
                        caller.AddDiagnosticMessage("A USB4™ Host shall have at least one DP IN adapter.", hostHasDpIn, false, false);
                    }

                    // All three rules must hold.
                    return hasRouters && hostHasDpIn && uniqueIds;
                };
        }

        /// <summary>
        /// The endpoint count field, found by searching upward from the router bundle, must equal
        /// the number of endpoint bundles.
        /// </summary>
        static Func<ValidatableItem, ValidatableItem, DataBundle, bool> PcieEndpointCollectionIsValid()
        {
            return
                delegate(ValidatableItem validatable, ValidatableItem caller, DataBundle doNotUse)
                {
                    var dataBundles     = (DataBundleCollection) validatable;

                    // A count of -1 can never equal a bundle count.
                    bool valid          = ((VIFFieldNumeric) GetItem(VIFId.USB4_Num_PCIe_Endpoints, dataBundles.Container)).NumericValue
                                            == dataBundles.Bundles.Values.Count;

                    string msg          = "The number of PCIe endpoints shall be equal to USB4_Num_PCIe_Endpoints";

                    if(caller != null)
                    {
                        caller.AddDiagnosticMessage(msg, valid, false, false);
                    }

                    return valid;
                };
        }

        /// <summary>
        /// Sets the voltage step: 100 for PPS supplies, 50 for the other types, which matches the
        /// 50 the populators start with.
        /// </summary>
        internal static void SetVoltageFactor(long stype, VIFFieldEdit field)
        {
            // Called by PdoMinMaxVoltageUpdate with the PDO's supply type.
            if (stype == Value.StPps)
            {
                field.Factor    = 100L;
            }
            else
            {
                field.Factor    = 50L;
            }
        }

        /// <summary>
        /// True only for values of 0 and above; -1 is the unset marker used throughout this class.
        /// </summary>
        internal static bool HasValue(VIFFieldNumeric field)
        {
            return   field.NumericValue != -1L && field.NumericValue >= 0L;
        }

        /// <summary>
        /// True only when both the min and the max hold values.
        /// </summary>
        static bool BothHaveValues(ref MinMaxFields fields)
        {
            return HasValue(fields.min) && HasValue(fields.max);
        }

        /// <summary>
        /// True when the given field has a value and its partner does not.
        /// </summary>
        static bool OnlyOneHasValue(VIFFieldNumeric field, ref MinMaxFields fields)
        {
            return HasValue(field) && !BothHaveValues(ref fields);
        }

        /// <summary>
        /// Fixed YES requires min equal to max; fixed NO requires min at most max. The max must
        /// also equal the list size. Fixed NO with min 1, max 3 and two bundles passes the range
        /// but fails the count; -1 on either side relaxes the range test.
        /// </summary>
        static bool SvidModesMinMaxValidate(DependencyGroup group,
            VIFId isFixed,
            VIFId min,
            VIFId max,
            BundleId svidCollection)
        {
            // Returns a message template with {0} and {1} left open, or an empty string when the
            // fixed flag is unset.
            Func<VIFFieldNumeric, bool, string> minAndMaxFormatString =
                delegate (VIFFieldNumeric isFixedYN, bool isMinField)
                {
                    var format  = string.Empty;
                    // Doubled braces stay as placeholders for AddDiagnosticMessage.
                    if (isFixedYN.NumericValue == 1)
                    {
                        format  = string.Format("When {0} is set to YES, then {{0}} shall be equal to {{1}}.",
                            isFixedYN.Id);
                    }
                    else if (isFixedYN.NumericValue == 0)
                    {
                        format  = string.Format("When {0} is set to NO, then {{0}} shall be {1} than or equal to {{1}}.",
                            isFixedYN.Id,
                            isMinField ? "less" : "greater");
                    }

                    return format;
                };

            // The fixed flag comes from the group's own container, the same bundle as min and max.
            var fixedYN             = (VIFFieldNumeric) group.Container.Field(isFixed);
            var minField            = (VIFFieldNumeric) group.GetValidatableItem(min);
            var maxField            = (VIFFieldNumeric) group.GetValidatableItem(max);
            var svidCollectionField = (DataBundleCollection) group.GetValidatableItem(svidCollection);

            bool minValid           = minField.IsValid();
            bool maxValid           = maxField.IsValid();
            // With the fixed flag at neither 0 nor 1 and both values set, the range fails.
            bool minRange           =  maxField.NumericValue == -1
                                    || (    fixedYN.NumericValue == 1
                                         && minField.NumericValue == maxField.NumericValue)
                                    || (    fixedYN.NumericValue == 0
                                         && minField.NumericValue <= maxField.NumericValue);
            // Same test as minRange except that here an unset min relaxes it.
            bool maxRange           =  minField.NumericValue == -1
                                    || (    fixedYN.NumericValue == 1
                                         && minField.NumericValue == maxField.NumericValue)
                                    || (    fixedYN.NumericValue == 0
                                         && minField.NumericValue <= maxField.NumericValue);

            if(minField.IsRequired(false))
            {
                group.ItemIsValid(minField.Id, minValid && minRange);
            }

            // An unset max passes the count rule.
            var maxSvidNumber       = maxField.NumericValue == svidCollectionField.Bundles.Count
                                        || maxField.NumericValue == -1;

            if(maxField.IsRequired(false))
            {
                group.ItemIsValid(maxField.Id, maxValid && maxRange && maxSvidNumber);
            }

            // The list side uses the same count test as the max field.
            var svidCollectionHasRange  = maxField.NumericValue == svidCollectionField.Bundles.Count
                                            || maxField.NumericValue == -1;
            var svidCollectionValid     = svidCollectionField.IsValid() && svidCollectionHasRange;

            if(svidCollectionField.IsRequired(false))
            {
                group.ItemIsValid(svidCollectionField.Id, svidCollectionValid);
            }

            // The count message names the max field, the list's id string and the list.
            string countFormat   = "{0} shall be equal to the number of {1}s in {2}.";
            if(minField.IsRequired(false))
            {
                minField.AddDiagnosticMessage(
                    minAndMaxFormatString(fixedYN, true),
                    minRange,
                    false,
                    false,
                    minField, maxField);
            }
            if(maxField.IsRequired(false))
            {
                maxField.AddDiagnosticMessage(
                    minAndMaxFormatString(fixedYN, false),
                    maxRange,
                    false,
                    false,
                    maxField, minField);
                maxField.AddDiagnosticMessage(
                    countFormat,
                    maxSvidNumber,
                    false,
                    false,
                    maxField, svidCollectionField.IdString(), svidCollectionField);
            }
            if (svidCollectionField.IsRequired(false))
            {
                svidCollectionField.AddDiagnosticMessage(
                    countFormat,
                    svidCollectionHasRange,
                    false,
                    false,
                    maxField, svidCollectionField.IdString(), svidCollectionField);
            }

            // Returns the three group flags, including those of members that were not required.
            return group.ItemIsValid(new ValidatableId(min))
                && group.ItemIsValid(new ValidatableId(max))
                && group.ItemIsValid(new ValidatableId(svidCollection));
        }

        /// <summary>
        /// Refreshes the list display only when the fixed flag triggered the update, so list views
        /// follow a change between fixed and non-fixed.
        /// </summary>
        static void SvidModesMinMaxUpdate(ValidatableId id, DependencyGroup group, VIFId isFixed, VIFId min, VIFId max, BundleId svidCollection)
        {
            var fixedYN             = GetItem(new ValidatableId(isFixed), group.Container)
                                            as VIFFieldCombo;
            var svidCollectionField = (DataBundleCollection) group.GetValidatableItem(svidCollection);

            // Any other trigger changes nothing.
            if (id.FieldId == isFixed)
            {
                svidCollectionField.UpdateDisplay();
            }
        }

        /// <summary>
        /// The count field must equal the number of bundles in the list, or be -1. Num_Src_PDOs 3
        /// with two PDOs fails both required items; -1 passes both.
        /// </summary>
        static Func<DependencyGroup, bool> FieldMatchesCollectionSize(VIFId id, BundleId type)
        {
            return
                delegate(DependencyGroup group)
                {
                    var countField          = (VIFFieldNumeric) group.GetValidatableItem(id);
                    var collectionField     = (DataBundleCollection) group.GetValidatableItem(type);

                    var countFieldId        = new ValidatableId(id);
                    var collectionId        = new ValidatableId(type);

                    // The count is compared directly with the bundle count.
                    var countMatches        = countField.NumericValue == collectionField.Bundles.Count;
                    // Count side and list side share the same rule.
                    var countFieldOk        = countMatches || countField.NumericValue == -1;

                    var collectionOk        = countMatches || countField.NumericValue == -1;

                    // Only required items receive a group flag and a message.
                    if(countField.IsRequired(false))
                    {
                        group.ItemIsValid(countFieldId, countField.IsValid() && countFieldOk);
                    }

                    if(collectionField.IsRequired(false))
                    {
                        group.ItemIsValid(collectionId, collectionField.IsValid() && collectionOk);
                    }

                    // Note that we really don't care how the individual checks turn out
                    var isValid             = group.ItemIsValid(countFieldId) && group.ItemIsValid(collectionId);

                    string format  = "{0} shall be equal to the number of {1}s in {2}.";

                    if(countField.IsRequired(false))
                    {
                        countField.AddDiagnosticMessage(
                            format,
                            countFieldOk,
                            false,
                            false,
                            countField, collectionField.IdString(), collectionField);
                    }
                    if(collectionField.IsRequired(false))
                    {
                        collectionField.AddDiagnosticMessage(
                            format,
                            collectionOk,
                            false,
                            false,
                            countField, collectionField.IdString(), collectionField);
                    }

                    return isValid;
                };
        }

        /// <summary>
        /// Wraps SvidModesMinMaxValidate with the ids captured, to fit the group's validate
        /// signature.
        /// </summary>
        static Func<DependencyGroup, bool> SvidModesMinMaxValidateFunc(VIFId isFixed, VIFId min, VIFId max, BundleId svidCollection)
        {
            return
                delegate(DependencyGroup group)
                {
                    return SvidModesMinMaxValidate(group, isFixed, min, max, svidCollection);
                };
        }

        /// <summary>
        /// Wraps SvidModesMinMaxUpdate in the same way for the update signature.
        /// </summary>
        static Action<ValidatableId, DependencyGroup> SvidModesMinMaxUpdateFunc(VIFId isFixed, VIFId min, VIFId max, BundleId svidCollection)
        {
            return
                delegate(ValidatableId id, DependencyGroup group)
                {
                    SvidModesMinMaxUpdate(id, group, isFixed, min, max, svidCollection);
                };
        }

        /// <summary>
        /// An update that sets the field to 1 when the port's USB4_DFP_Supported is 1.
        /// </summary>
        static Action<ValidatableItem> RespondsDiscoverIdSopUpdate()
        {
            return VIFDefsHelperFunctions.SetIf(
                IsUsb4DFP,
                1L);
        }
        
        /// <summary>
        /// Applies a lower bound to whichever DP adapter counts are required: Min(1) on a USB4 hub,
        /// Min(0) otherwise. It runs only when the trigger is neither count.
        /// </summary>
        static void DpAdaptersUpdate(ValidatableId trigger, DependencyGroup group)
        {
            VIFFieldNumeric inAdapters   = (VIFFieldNumeric) group.GetValidatableItem(VIFId.USB4_Num_DP_IN_Adapters);
            VIFFieldNumeric outAdapters  = (VIFFieldNumeric) group.GetValidatableItem(VIFId.USB4_Num_DP_OUT_Adapters);

            VIFDefsHelperFunctions.Set(inAdapters.NumericValue, false);
            // The first condition that holds picks the bound; AlwaysTrue supplies the fallback.
            var setOutAdapters          = VIFDefsHelperFunctions.SetIf(
                                            outAdapters,
                                            new List<ConditionalUpdate<long>>
                                            {
                                                new ConditionalUpdate<long>(
                                                    IsUsb4Hub,
                                                    VIFDefsHelperFunctions.Min(1)),
                                                new ConditionalUpdate<long>(
                                                    VIFDefsHelperFunctions.AlwaysTrue,
                                                    VIFDefsHelperFunctions.Min(0))
                                            });

            // A direct edit of either count skips the bounds.
            if( trigger.FieldId != VIFId.USB4_Num_DP_IN_Adapters
                && trigger.FieldId != VIFId.USB4_Num_DP_OUT_Adapters)
            {
                // Only required fields receive the bound.
                if (group.ItemIsRequired(new ValidatableId(VIFId.USB4_Num_DP_IN_Adapters)))
                {
                    setOutAdapters(group.GetValidatableItem(VIFId.USB4_Num_DP_IN_Adapters));
                }

                if (group.ItemIsRequired(new ValidatableId(VIFId.USB4_Num_DP_OUT_Adapters)))
                {
                    setOutAdapters(group.GetValidatableItem(VIFId.USB4_Num_DP_OUT_Adapters));
                }
            }
        }

        /// <summary>
        /// A USB4 peripheral with at least one DP-tunneling UFP in this router must have a DP IN
        /// plus DP OUT total above 0. Counts 0 and 2 give 2 and pass; counts 0 and 0 fail both
        /// required fields.
        /// </summary>
        static bool DpAdaptersValidate(DependencyGroup group)
        {
            VIFFieldNumeric inAdapters   = (VIFFieldNumeric) group.GetValidatableItem(VIFId.USB4_Num_DP_IN_Adapters);
            VIFFieldNumeric outAdapters  = (VIFFieldNumeric) group.GetValidatableItem(VIFId.USB4_Num_DP_OUT_Adapters);

            string msg      = string.Empty;
            var inValid     = inAdapters.IsValid();
            var outValid    = outAdapters.IsValid();
            var inProd      = true;
            var outProd     = true;

            // PortsInRouterCount counts matching UFP ports across components whose router index
            // matches this router.
            if( IsUsb4Peripheral(inAdapters, null, inAdapters.Container)
                && VIFDefsHelperFunctions.GreaterThan(
                    PortsInRouterCount(
                        VIFDefsHelperFunctions.And(
                            IsUsb4UFP,
                            VIFDefsHelperFunctions.IsEqual(VIFId.USB4_DP_Tunneling_Supported, 1)),
                        1),
                    0)
                    (inAdapters,
                        null,
                        inAdapters.Container))
            {
                msg     = string.Format(
                            "A USB4 Peripheral that supports DP Tunneling "
                                + "shall have at least one DP Adapter (either IN or OUT or both).");

                // A count that is not required or is empty adds 0.
                var inVal   = inAdapters.IsRequired(false) && !inAdapters.IsEmpty() ? inAdapters.NumericValue : 0;
                var outVal  = outAdapters.IsRequired(false) && !outAdapters.IsEmpty() ? outAdapters.NumericValue : 0;

                // Either adapter type is enough to pass.
                var sum     = inVal + outVal;

                if(inAdapters.IsRequired(false))
                {
                    inProd  = sum > 0;
                }

                if(outAdapters.IsRequired(false))
                {
                    outProd = sum > 0;
                }
            }

            // Each required field's flag combines its own validity with the total rule.
            if(inAdapters.IsRequired(false))
            {
                group.ItemIsValid(inAdapters.Id, inValid && inProd);
            }

            if(outAdapters.IsRequired(false))
            {
                group.ItemIsValid(outAdapters.Id, outValid && outProd);
            }

            var isValid = group.ItemIsValid(inAdapters.Id)
                            && group.ItemIsValid(outAdapters.Id);

            if(!string.IsNullOrEmpty(msg))
            {
                if(inAdapters.IsRequired(false))
                {
                    inAdapters.AddDiagnosticMessage(msg, inProd, false, false, inAdapters, outAdapters);
                }

                if(outAdapters.IsRequired(false))
                {
                    outAdapters.AddDiagnosticMessage(msg, outProd, false, false, outAdapters, inAdapters);
                }
            }

            return isValid;
        }

        /// <summary>
        /// A captive cable and sourcing VCONN may not both be YES. When one of the two is not
        /// required, the other's flag is returned before any diagnostic is added.
        /// </summary>
        static bool CaptiveOrSourcesVconnValidate(DependencyGroup group)
        {
            VIFFieldNumeric captive = (VIFFieldNumeric) group.GetValidatableItem(VIFId.Captive_Cable);
            VIFFieldNumeric sources = (VIFFieldNumeric) group.GetValidatableItem(VIFId.Type_C_Sources_VCONN);

            bool captiveValid       = captive.IsValid();
            bool sourcesValid       = sources.IsValid();

            // Both flags use the same test, so the two required fields pass or fail together.
            bool validCaptive       = captive.NumericValue != 1 || sources.NumericValue != 1;
            bool validSources       = captive.NumericValue != 1 || sources.NumericValue != 1;

            if(captive.IsRequired(false))
            {
                group.ItemIsValid(captive.Id, captiveValid && validCaptive);
            }

            if(sources.IsRequired(false))
            {
                group.ItemIsValid(sources.Id, sourcesValid && validSources);
            }

            // Early return: only the required member's flag is reported.
            if (!captive.IsRequired(false))
            {
                return group.ItemIsValid(sources.Id);
            }

            if (!sources.IsRequired(false))
            {
                return group.ItemIsValid(captive.Id);
            }

            bool isValid            = group.ItemIsValid(captive.Id)
                                        && group.ItemIsValid(sources.Id);

            var format  = "{0} and {1} cannot both be set to YES.";
            if(captive.IsRequired(false))
            {
                captive.AddDiagnosticMessage(format, validCaptive, false, false, captive, sources);
            }

            if(sources.IsRequired(false))
            {
                sources.AddDiagnosticMessage(format, validSources, false, false, sources, captive);
            }

            return isValid;
        }

        /// <summary>
        /// Resets both option lists, then limits them. An eMarker port must be captive and does not
        /// source VCONN. Elsewhere, sourcing VCONN is set to YES when VCONN swap-to-on is YES, and
        /// a settled YES rules out a captive cable.
        /// </summary>
        static void CaptiveOrSourcesVconnUpdate(ValidatableId trigger, DependencyGroup group)
        {
            VIFFieldCombo captive       = (VIFFieldCombo) group.GetValidatableItem(VIFId.Captive_Cable);
            // Every call starts from the full option set, so earlier limits do not pile up.
            captive.ResetOptions();

            VIFFieldCombo sources       = (VIFFieldCombo) group.GetValidatableItem(VIFId.Type_C_Sources_VCONN);
            sources.ResetOptions();

            var pdType              = (VIFFieldNumeric) GetItem(VIFId.PD_Port_Type, group.Container);

            // The eMarker case fixes the captive option to 1 and, if required, the sourcing option
            // to 0.
            if(pdType.NumericValue == Value.PdEMarker)
            {
                captive.SetOptions(new List<long>{ 1L });
                if(sources.IsRequired(false))
                {
                    sources.SetOptions(new List<long>{ 0L });
                }
            }
            else
            {
                if(sources.IsRequired(false))
                {
                    // The conditional setter is built and applied to the field at once.
                    VIFDefsHelperFunctions.SetIf(
                        sources,
                        VIFDefsHelperFunctions.IsEqual(VIFId.VCONN_Swap_To_On_Supported, 1),
                        1L
                    )(sources);

                    // The captive option is limited only once sourcing VCONN is fixed at YES.
                    if(sources.IsFullyConstrained && sources.NumericValue == 1)
                    {
                        captive.SetOptions(new List<long>{ 0L });
                    }
                }
            }
        }

        /// <summary>
        /// Sets the step size of the min and max voltage from the supply type. The supply type is
        /// found by searching upward from the group's container.
        /// </summary>
        static Action<ValidatableId, DependencyGroup> PdoMinMaxVoltageUpdate(
            VIFId supplyTypeId, VIFId minId, VIFId maxId)
        {
            return
                delegate(ValidatableId trigger, DependencyGroup group)
                {
                    // "as" gives null rather than throwing if the item is not a combo.
                    var supplyType  = GetItem(supplyTypeId, group.Container) as VIFFieldCombo;
                    var min         = (VIFFieldEdit) group.GetValidatableItem(minId);
                    var max         = (VIFFieldEdit) group.GetValidatableItem(maxId);

                    // Only required fields have their step changed.
                    if(min.IsRequired(false))
                    {
                        SetVoltageFactor(supplyType.NumericValue, min);
                    }

                    if(max.IsRequired(false))
                    {
                        SetVoltageFactor(supplyType.NumericValue, max);
                    }
                };
        }

        /// <summary>
        /// Min voltage must be strictly below max once each is divided by its own step. With step
        /// 100, 3300 and 3340 give 33 and 33, so they are not ascending.
        /// </summary>
        static Func<DependencyGroup, bool> PdoMinMaxVoltageValidate(
            VIFId minId, VIFId maxId)
        {
            return
                delegate(DependencyGroup group)
                {
                    MinMaxFields fields;
                    fields.min      = (VIFFieldEdit) group.GetValidatableItem(minId);
                    fields.max      = (VIFFieldEdit) group.GetValidatableItem(maxId);

                    var minValid    = fields.min.IsValid();
                    var maxValid    = fields.max.IsValid();

                    // Integer division by each field's own factor.
                    var ascOrder    =     fields.min.NumericValue / fields.min.Factor
                                        < fields.max.NumericValue / fields.max.Factor;

                    // && binds tighter than ||: both set and ascending, or only this field set, or
                    // this field unset.
                    var minOrderOk  =      BothHaveValues(ref fields) && ascOrder
                                        || OnlyOneHasValue(fields.min, ref fields)
                                        || fields.min.NumericValue == -1L;
                    var maxOrderOk  =      BothHaveValues(ref fields) && ascOrder
                                        || OnlyOneHasValue(fields.max, ref fields)
                                        || fields.max.NumericValue == -1L;                    

                    // The stored flag is stricter than the message flag: the pair must be
                    // ascending or the partner unset.
                    if(fields.min.IsRequired(false))
                    {
                        group.ItemIsValid(fields.min.Id, minValid && (ascOrder || fields.max.NumericValue == -1L));
                    }

                    if(fields.max.IsRequired(false))
                    {
                        group.ItemIsValid(fields.max.Id, maxValid && (ascOrder || fields.min.NumericValue == -1L));
                    }

                    var result      = group.ItemIsValid(fields.min.Id) && group.ItemIsValid(fields.max.Id);
                    if(fields.min.IsRequired(false))
                    {
                        fields.min.AddDiagnosticMessage("{0} shall be strictly less than {1}.", minOrderOk, false, false, fields.min, fields.max);
                    }

                    if(fields.max.IsRequired(false))
                    {
                        fields.max.AddDiagnosticMessage("{0} shall be strictly greater than {1}.", maxOrderOk, false, false, fields.max, fields.min);        
                    }

                    return result;
                };
        }

        /// <summary>
        /// Replaces illegal file name characters with '-'
        /// </summary>
        public static string SanitizeFileName(string rawName)
        {
            // Every invalid character becomes one dash. Where '/' and ':' are invalid, "a/b:c"
            // gives "a-b-c", and "a//b" gives "a--b". A null name throws.
            string[] parts    = rawName.Split(BadFileNameChars);
            string  sanitized = "";
            bool isFirst = true;
            // Dashes are written between the split parts, so a bad character at either end becomes
            // a leading or trailing dash.
            foreach (var substring in parts)
            {
                if(!isFirst)
                {
                    sanitized += "-";
                }

                isFirst = false;
                sanitized += substring;
            }
            return sanitized;
        }

        /// <summary>
        /// False for a null bundle. True if any VIF name part is non-empty or the bundle has a
        /// Port_Label field, whatever the label's text.
        /// </summary>
        static bool CanGenerateDefaultComponentName(DataBundle dataBundle)
        {
            if(dataBundle == null)
            {
                return false;
            }

            // Checked in order; the first non-empty part decides.
            if(!string.IsNullOrEmpty(dataBundle.VIF.Vendor_Name))
            {
                return true;
            }

            if(!string.IsNullOrEmpty(dataBundle.VIF.Model_Part_Number))
            {
                return true;
            }

            if(!string.IsNullOrEmpty(dataBundle.VIF.Product_Revision))
            {
                return true;
            }

            if(!string.IsNullOrEmpty(dataBundle.VIF.TID))
            {
                return true;
            }

            // A label field counts even when it is empty.
            if(dataBundle.Validatables.ContainsKey(new ValidatableId(VIFId.Port_Label)))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns null when no name can be formed. When every part is empty it returns the text
        /// for emptyName. Otherwise it returns vendor, part number, revision and TID joined by
        /// "__", optionally with the port label, then sanitized. "V", "M1", "2", "" give
        /// "V__M1__2__".
        /// </summary>
        public static string GenerateDefaultComponentName(
            ComponentBundle dataBundle,
            DefaultNameOnEmpty emptyName,
            IncludePortLabelInDefaultName includePortLabel = IncludePortLabelInDefaultName.No)
        {
            if (!CanGenerateDefaultComponentName(dataBundle))
            {
                return null;
            }

            // The port label counts toward "all empty" even when it will not be appended.
            if ((dataBundle.VIF.Vendor_Name
                        + dataBundle.VIF.Model_Part_Number
                        + dataBundle.VIF.Product_Revision
                        + dataBundle.VIF.TID
                        + dataBundle.PortLabel
                        ) == "")
            {
                switch (emptyName)
                {
                    case DefaultNameOnEmpty.Empty:
                        return "";
                    case DefaultNameOnEmpty.Display:
                        return "<New VIF Component>";
                    case DefaultNameOnEmpty.FileName:
                        return "Unnamed_Component";
                }
            }

            // Empty parts still keep their "__" separators, so positions stay fixed.
            string ret  = dataBundle.VIF.Vendor_Name    + "__" +
                          dataBundle.VIF.Model_Part_Number
                                                        + "__" +
                          dataBundle.VIF.Product_Revision
                                                        + "__" +
                          dataBundle.VIF.TID;

            // The port label is appended only when includePortLabel is Yes, and only if the label
            // is non-empty.
            if(includePortLabel == IncludePortLabelInDefaultName.Yes)
            {
                if(!string.IsNullOrEmpty(dataBundle.PortLabel))
                {
                    ret += "__" + dataBundle.PortLabel;
                }
            }

            return SanitizeFileName(ret);
        }

        /// <summary>
        /// Detaches the UI from the current component, re-points the new component's
        /// non-component-level items, attaches UI and tabs, then keeps or moves the tab selection.
        /// </summary>
        public static void SwitchToComponent(int index)
        {
            // An empty list clears the selection to -1.
            if (ComponentList.Count == 0)
            {
                ComponentIndex = -1;
                return;
            }

            // The old component is detached before the index is checked.
            if (ComponentIndex >= 0 && ComponentIndex < ComponentList.Count)
            {
                ComponentList[ComponentIndex].DetatchUI();
            }
            // An out-of-range index returns after the detach and leaves ComponentIndex unchanged.
            if (index < 0 || index >= ComponentList.Count)
            {
                return;
            }
            ComponentIndex = index;

            // Items marked ComponentLevel keep their container; all others point to the selected
            // component.
            foreach(var kvp in ComponentList[ComponentIndex].Validatables)
            {
                if(!kvp.Value.ComponentLevel)
                {
                    kvp.Value.Container = ComponentList[ComponentIndex];
                }
            }

            // Attach the component-level UI components to the selected component
            ComponentList[ComponentIndex].AttachUI(ComponentDataBundleSchema);
            // Tabs are attached after the component's own UI.
            VIFTabControl.AttachComponent(ComponentList[ComponentIndex]);

            StayHereOrGoToFirstVisibleItem(ComponentIndex);
        }

        /// <summary>
        /// Forwards to the tab control, which picks the page to show for the component.
        /// </summary>
        public static void StayHereOrGoToFirstVisibleItem(int index)
        {
            VIFTabControl.StayHereOrGoToFirstVisibleItem(index);
        }

        public static void GotoFirstVisibleItem(int index)
        {
            VIFTabControl.GotoFirstVisibleItem(index);
        }

        /// <summary>
        /// One state shared by every component, holding the latency option lists and the cable type
        /// seen by the last update.
        /// </summary>
        private static class CableProductTypeState
        {
            /// <summary>
            /// Passive latencies use keys 1 to 8.
            /// </summary>
            public static SortedList<long, string> PassiveCableLatencyList = new SortedList<long, string>()
            {
                { 1L, "<10ns" },
                { 2L, "10ns - 20ns" },
                { 3L, "20ns - 30ns" },
                { 4L, "30ns - 40ns" },
                { 5L, "40ns - 50ns" },
                { 6L, "50ns - 60ns" },
                { 7L, "60ns - 70ns" },
                { 8L, "> 70ns" }
            };

            /// <summary>
            /// Active latencies share keys 1 to 7 with the passive list but give key 8 another
            /// label and add 9 and 10, so one key can mean a different latency in each list.
            /// </summary>
            public static SortedList<long, string> ActiveCableLatencyList = new SortedList<long, string>()
            {
                { 1L, "<10ns" },
                { 2L, "10ns - 20ns" },
                { 3L, "20ns - 30ns" },
                { 4L, "30ns - 40ns" },
                { 5L, "40ns - 50ns" },
                { 6L, "50ns - 60ns" },
                { 7L, "60ns - 70ns" },
                { 8L, "1000ns" },
                { 9L, "2000ns" },
                { 10L, "3000ns" }
            };

            /// <summary>
            /// Cable type seen by the previous and current update; -1 means none yet.
            /// </summary>
            public static long PreviousValue = -1L;
            public static long CurrentValue = -1L;
            /// <summary>
            /// Set during load so the next latency update keeps the value read from the file.
            /// </summary>
            public static bool Loading = false;
        }

        /// <summary>
        /// Limits Product_Type to the eMarker type on an eMarker port, or to passive and active
        /// cable on a cable product, and records the type before and after.
        /// </summary>
        private static void CableProductTypeUpdate(ValidatableItem field)
        {
            // The previous value is saved before the options may change the current one.
            CableProductTypeState.PreviousValue = CableProductTypeState.CurrentValue;

            var container   = field.Container;
            // The eMarker test comes first, so it wins even on a cable product.
            if(((VIFFieldNumeric) container.Field(VIFId.PD_Port_Type)).NumericValue == Value.PdEMarker)
            {
                ((VIFFieldCombo) container.Field(VIFId.Product_Type)).SetOptions(new List<long> { Value.PtEMarker });
            }
            else if(field.Container.VIF.VIF_Product_Type == Value.Cable)
            {   // We're configuring a cable -- choose passive (3) or active (4).
                ((VIFFieldCombo) container.Field(VIFId.Product_Type)).SetOptions(new List<long> { Value.PtPassiveCable, Value.PtActiveCable });
            }
            // If we're configuring a port, the value will be set to "n/a"...

            CableProductTypeState.CurrentValue = ((VIFFieldNumeric) container.Field(VIFId.Product_Type)).NumericValue;
        }

        /// <summary>
        /// Starts a load: sets the Loading flag, fills the latency options for the loaded cable
        /// type using the raw value from the file, and records the type.
        /// </summary>
        private static void CableProductTypeOnLoad(ValidatableItem field)
        {
            // The flag stays set until CableLatencyUpdate clears it.
            CableProductTypeState.Loading = true;

            var dataBundle          = field.Container;
            var productTypeField    = (VIFFieldNumeric) dataBundle.Field(VIFId.Product_Type);
            var latencyField        = (VIFFieldCombo) dataBundle.Field(VIFId.Cable_Latency);
            var productType         = productTypeField.NumericValue;

            // Other product types leave the latency options as they are.
            if(productType == Value.PtPassiveCable)   // passive
            {
                latencyField.ReplaceOptions(
                     CableProductTypeState.PassiveCableLatencyList,
                     latencyField.RawValueFromVif);
            }
            else if(productType == Value.PtActiveCable)  // active
            {
                latencyField.ReplaceOptions(
                    CableProductTypeState.ActiveCableLatencyList,
                    latencyField.RawValueFromVif);
            }

            CableProductTypeState.CurrentValue = productType;
        }

        /// <summary>
        /// Swaps the latency options to match the cable type. The selection is kept if the type has
        /// not changed since the last update, or during load; otherwise it is cleared to -1.
        /// Changing from passive to active therefore clears it.
        /// </summary>
        private static void CableLatencyUpdate(ValidatableItem field)
        {
            DataBundle container        = field.Container;
            var cableLatencyField		= (VIFFieldCombo)       container.Field(VIFId.Cable_Latency);
            var cableProductTypeField   = (VIFFieldNumeric)     container.Field(VIFId.Product_Type);

            // A -1 passed to ReplaceOptions drops the old selection.
            long currentValue           = CableProductTypeState.CurrentValue == cableProductTypeField.NumericValue ||
                                          CableProductTypeState.Loading
                                             ? cableLatencyField.NumericValue
                                             : -1L;

            // Hack: to keep the cableLatencyField from diagnosing itself as invalid
            // when its options may diagnose valid in the future, be sure to let it keep its current
            // HasBeenValidated flag.

            bool hasBeenValidated       = container.Field(VIFId.Cable_Latency).HasBeenValidated;

            // At this point, the cable latency field has only "n/a" in its options dictionary.

            if(cableProductTypeField.NumericValue == Value.PtPassiveCable)
            {   // Passive Cable
                
                cableLatencyField.ReplaceOptions(
                    CableProductTypeState.PassiveCableLatencyList,
                        currentValue);
            }
            else if(cableProductTypeField.NumericValue == Value.PtActiveCable)
            {   // Active Cable
                cableLatencyField.ReplaceOptions(
                    CableProductTypeState.ActiveCableLatencyList,
                        currentValue);

            }

            // Records the type so the next call can tell whether it changed.
            CableProductTypeState.PreviousValue   = CableProductTypeState.CurrentValue;
            CableProductTypeState.CurrentValue    = cableProductTypeField.NumericValue;

            // The earlier validated flag is restored after the options change.
            cableLatencyField.HasBeenValidated    = hasBeenValidated;
            CableProductTypeState.Loading        = false;
        }

        /// <summary>
        /// Each predicate property builds a new delegate on every read. A port product with
        /// USB_PD_Support equal to 1.
        /// </summary>
        static Func<ValidatableItem, ValidatableItem, DataBundle, bool> IsPortWithPD
        {
            get
            {
                return VIFDefsHelperFunctions
                             .And(
                                VIFDefsHelperFunctions.VifProductTypeEqual(Value.PortProduct),
                                VIFDefsHelperFunctions.IsEqual(VIFId.USB_PD_Support, 1));
            }
        }

        /// <summary>
        /// A PD port whose PD type is not eMarker.
        /// </summary>
        static Func<ValidatableItem, ValidatableItem, DataBundle, bool> IsNonEMarkerPortWithPD
        {
            get
            {
                return VIFDefsHelperFunctions
                             .And(
                                  IsPortWithPD,
                                  VIFDefsHelperFunctions.Unequal(VIFId.PD_Port_Type, Value.PdEMarker));
            }
        }

        /// <summary>
        /// The connector type equals the Type-C value.
        /// </summary>
        static Func<ValidatableItem, ValidatableItem, DataBundle, bool> IsTypeC
        {
            get
            {
                return VIFDefsHelperFunctions
                            .IsEqual(VIFId.Connector_Type, Value.TypeC);
            }
        }

        /// <summary>
        /// A port product whose USB4_Supported is 1.
        /// </summary>
        static Func<ValidatableItem, ValidatableItem, DataBundle, bool> IsUsb4Port
        {
            get
            {
                return VIFDefsHelperFunctions
                            .And(
                                VIFDefsHelperFunctions.VifProductTypeEqual(Value.PortProduct),
                                VIFDefsHelperFunctions.IsEqual(VIFId.USB4_Supported, 1));
            }
        }

        /// <summary>
        /// DFP YES and UFP not YES.
        /// </summary>
        static Func<ValidatableItem, ValidatableItem, DataBundle, bool> IsUsb4DFPOnly
        {
            get
            {
                return VIFDefsHelperFunctions
                            .And(
                                IsUsb4DFP,
                                VIFDefsHelperFunctions.Not(IsUsb4UFP));
            }
        }

        /// <summary>
        /// UFP YES and DFP not YES.
        /// </summary>
        static Func<ValidatableItem, ValidatableItem, DataBundle, bool> IsUsb4UFPOnly
        {
            get
            {
                return VIFDefsHelperFunctions
                            .And(
                                IsUsb4UFP,
                                VIFDefsHelperFunctions.Not(IsUsb4DFP));
            }
        }

        /// <summary>
        /// Both USB4 DFP and UFP set to YES.
        /// </summary>
        static Func<ValidatableItem, ValidatableItem, DataBundle, bool> IsUsb4DualRole
        {
            get
            {
                return VIFDefsHelperFunctions
                            .And(
                                IsUsb4UFP,
                                IsUsb4DFP);
            }
        }

        /// <summary>
        /// Reads only USB4_DFP_Supported, so it also holds on ports where USB4 is off.
        /// </summary>
        static Func<ValidatableItem, ValidatableItem, DataBundle, bool> IsUsb4DFP
        {
            get
            {
                return VIFDefsHelperFunctions
                            .IsEqual(VIFId.USB4_DFP_Supported, 1);
            }
        }

        /// <summary>
        /// Reads only USB4_UFP_Supported.
        /// </summary>
        static Func<ValidatableItem, ValidatableItem, DataBundle, bool> IsUsb4UFP
        {
            get
            {
                return VIFDefsHelperFunctions
                            .IsEqual(VIFId.USB4_UFP_Supported, 1);
            }
        }

        /// <summary>
        /// A USB4 port with neither DFP nor UFP set to YES.
        /// </summary>
        static Func<ValidatableItem, ValidatableItem, DataBundle, bool> IsUsb4BadPort
        {
            get
            {
                return VIFDefsHelperFunctions
                            .And(
                                IsUsb4Port,
                                VIFDefsHelperFunctions.Not(IsUsb4DFP),
                                VIFDefsHelperFunctions.Not(IsUsb4UFP));
            }
        }

        /// <summary>
        /// These Usb4Has* predicates count component bundles matching an inner test and compare the
        /// count with 0. Here the inner test is DFP YES.
        /// </summary>
        static Func<ValidatableItem, ValidatableItem, DataBundle, bool> Usb4HasDFP
        {
            get
            {
                return VIFDefsHelperFunctions
                             .DataBundleCountGreaterThan(
                                IsUsb4DFP,
                                0L,
                                1L,
                                BundleId.Component,
                                true,
                                "USB4 DFPs");
            }
        }

        /// <summary>
        /// Counts components whose USB4 port is DFP-only.
        /// </summary>
        static Func<ValidatableItem, ValidatableItem, DataBundle, bool> Usb4HasDFPOnly
        {
            get
            {
                return VIFDefsHelperFunctions
                             .DataBundleCountGreaterThan(
                                IsUsb4DFPOnly,
                                0L,
                                1L,
                                BundleId.Component,
                                true,
                                "USB4 UFPs");
            }
        }

        /// <summary>
        /// Counts UFP ports across components; it gates the product-wide class fields.
        /// </summary>
        static Func<ValidatableItem, ValidatableItem, DataBundle, bool> Usb4HasUFP
        {
            get
            {
                return VIFDefsHelperFunctions
                             .DataBundleCountGreaterThan(
                                IsUsb4UFP,
                                0L,
                                1L,
                                BundleId.Component,
                                true,
                                "USB4 UFPs");
            }
        }

        /// <summary>
        /// Counts UFP-only ports; IsUsb4Host requires none.
        /// </summary>
        static Func<ValidatableItem, ValidatableItem, DataBundle, bool> Usb4HasUFPOnly
        {
            get
            {
                return VIFDefsHelperFunctions
                            .DataBundleCountGreaterThan(
                                IsUsb4UFPOnly,
                                0L,
                                1L,
                                BundleId.Component,
                                true,
                                "USB4 UFPs");
            }
        }

        /// <summary>
        /// Counts ports that are both DFP and UFP.
        /// </summary>
        static Func<ValidatableItem, ValidatableItem, DataBundle, bool> Usb4HasDualRole
        {
            get
            {
                return VIFDefsHelperFunctions
                            .DataBundleCountGreaterThan(
                                IsUsb4DualRole,
                                0L,
                                1L,
                                BundleId.Component,
                                true,
                                "USB4 DRDs");
            }
        }

        /// <summary>
        /// Counts USB4 ports with neither role.
        /// </summary>
        static Func<ValidatableItem, ValidatableItem, DataBundle, bool> Usb4HasBadPort
        {
            get
            {
                return VIFDefsHelperFunctions
                            .DataBundleCountGreaterThan(
                                IsUsb4BadPort,
                                0L,
                                1L,
                                BundleId.Component,
                                true,
                                "Bad USB4 Ports");
            }
        }

        /// <summary>
        /// Exactly one UFP-only port across the product.
        /// </summary>
        static Func<ValidatableItem, ValidatableItem, DataBundle, bool> Usb4HasSingleUFPOnly
        {
            get
            {
                return VIFDefsHelperFunctions
                            .DataBundleCountEqual(
                                IsUsb4UFPOnly,
                                1L,
                                1L,
                                BundleId.Component,
                                true,
                                "USB4 UFPs");
            }
        }

        /// <summary>
        /// At least one component is a USB4 port.
        /// </summary>
        static Func<ValidatableItem, ValidatableItem, DataBundle, bool> IsUsb4Product
        {
            get
            {
                return VIFDefsHelperFunctions
                             .DataBundleCountGreaterThan(
                                IsUsb4Port,
                                0L,
                                1L,
                                BundleId.Component,
                                true,
                                "USB4 ports");
            }
        }

        /// <summary>
        /// A host has at least one DFP port, no UFP-only port and no port without a role.
        /// </summary>
        static Func<ValidatableItem, ValidatableItem, DataBundle, bool> IsUsb4Host
        {
            get
            {
                return VIFDefsHelperFunctions
                            .And(
                                Usb4HasDFP,
                                VIFDefsHelperFunctions.Not(Usb4HasUFPOnly),
                                VIFDefsHelperFunctions.Not(Usb4HasBadPort));
            }
        }

        /// <summary>
        /// A hub has exactly one UFP-only port, at least one DFP-only port, no dual-role port and
        /// no port without a role.
        /// </summary>
        static Func<ValidatableItem, ValidatableItem, DataBundle, bool> IsUsb4Hub
        {
            get
            {
                return VIFDefsHelperFunctions
                            .And(
                                Usb4HasSingleUFPOnly,
                                Usb4HasDFPOnly,
                                VIFDefsHelperFunctions.Not(Usb4HasDualRole),
                                VIFDefsHelperFunctions.Not(Usb4HasBadPort));
            }
        }

        /// <summary>
        /// A hub whose USB4_Dock is 1.
        /// </summary>
        static Func<ValidatableItem, ValidatableItem, DataBundle, bool> IsUsb4Dock
        {
            get
            {
                return VIFDefsHelperFunctions
                            .And(
                                IsUsb4Hub,
                                VIFDefsHelperFunctions.IsEqual(VIFId.USB4_Dock, 1));
            }
        }

        /// <summary>
        /// A peripheral has exactly one UFP-only port and no DFP or roleless port.
        /// </summary>
        static Func<ValidatableItem, ValidatableItem, DataBundle, bool> IsUsb4Peripheral
        {
            get
            {
                return VIFDefsHelperFunctions
                            .And(
                                Usb4HasSingleUFPOnly,
                                VIFDefsHelperFunctions.Not(Usb4HasDFP),
                                VIFDefsHelperFunctions.Not(Usb4HasBadPort));
            }
        }

        /// <summary>
        /// Any of the three shapes that PdUsbDataPortValidate accepts.
        /// </summary>
        static Func<ValidatableItem, ValidatableItem, DataBundle, bool> IsUsb4GoodProduct
        {
            get
            {
                return VIFDefsHelperFunctions
                            .Or(
                                IsUsb4Host,
                                IsUsb4Hub,
                                IsUsb4Peripheral);
            }
        }

        /// <summary>
        /// A USB4 product that fits none of the three shapes.
        /// </summary>
        static Func<ValidatableItem, ValidatableItem, DataBundle, bool> IsUsb4BadProduct
        {
            get
            {
                return VIFDefsHelperFunctions
                             .And(
                                IsUsb4Product,
                                VIFDefsHelperFunctions.Not(IsUsb4GoodProduct));
            }
        }



        /// <summary>
        /// True when the state machine field passes its own validity check.
        /// </summary>
        static Func<ValidatableItem, ValidatableItem, DataBundle, bool> ValidTypeCStateMachine
        {
            get
            {
                return VIFDefsHelperFunctions
                            .IsValid(VIFId.Type_C_State_Machine);
            }
        }

        /// <summary>
        /// The PD specification revision equals the PD 3 value.
        /// </summary>
        static Func<ValidatableItem, ValidatableItem, DataBundle, bool> IsPD3
        {
            get
            {
                return VIFDefsHelperFunctions
                            .IsEqual(VIFId.PD_Specification_Revision, Value.SpecRev3);
            }
        }

        /// <summary>
        /// The VIF-wide product type is Cable.
        /// </summary>
        static Func<ValidatableItem, ValidatableItem, DataBundle, bool> IsCable
        {
            get
            {
                return VIFDefsHelperFunctions
                            .VifProductTypeEqual(Value.Cable);
            }
        }

        /// <summary>
        /// A cable product, or any port whose PD type is eMarker.
        /// </summary>
        static Func<ValidatableItem, ValidatableItem, DataBundle, bool> IsCableOrEMarker
        {
            get
            {
                return VIFDefsHelperFunctions
                        .Or(IsCable,
                            VIFDefsHelperFunctions.IsEqual(VIFId.PD_Port_Type, Value.PdEMarker));
            }
        }

        /// <summary>
        /// Device YES with host NO.
        /// </summary>
        static Func<ValidatableItem, ValidatableItem, DataBundle, bool> TypeCDeviceOnly
        {
            get
            {
                return VIFDefsHelperFunctions
                        .And(
                            VIFDefsHelperFunctions.IsEqual(VIFId.Type_C_Can_Act_As_Device, 1),
                            VIFDefsHelperFunctions.IsEqual(VIFId.Type_C_Can_Act_As_Host, 0));
            }
        }

        /// <summary>
        /// Host YES with device NO.
        /// </summary>
        static Func<ValidatableItem, ValidatableItem, DataBundle, bool> TypeCHostOnly
        {
            get
            {
                return VIFDefsHelperFunctions
                        .And(
                            VIFDefsHelperFunctions.IsEqual(VIFId.Type_C_Can_Act_As_Host, 1),
                            VIFDefsHelperFunctions.IsEqual(VIFId.Type_C_Can_Act_As_Device, 0));
            }
        }

        /// <summary>
        /// Type-A or Micro-AB connectors, or a Type-C SRC or DRP state machine.
        /// </summary>
        static Func<ValidatableItem, ValidatableItem, DataBundle, bool> CanProvidePower
        {
            get
            {
                return VIFDefsHelperFunctions
                            .Or(VIFDefsHelperFunctions.IsOneOf( VIFId.Connector_Type,
                                                                new long[] { Value.TypeA, Value.TypeMicroAB }),
                                VIFDefsHelperFunctions.IsOneOf( VIFId.Type_C_State_Machine,
                                                                new long[] { Value.SmSRC, Value.SmDRP }));
            }
        }

        /// <summary>
        /// One of the three dual-role PD port types.
        /// </summary>
        static Func<ValidatableItem, ValidatableItem, DataBundle, bool> PdDualRole
        {
            get
            {
                return VIFDefsHelperFunctions
                            .IsOneOf(   VIFId.PD_Port_Type,
                                        new long[] { Value.PdConsProv, Value.PdProvCons, Value.PdDRP });
            }
        }

        /// <summary>
        /// Type-A or Micro-AB connectors, or Type-C host capability set to 1.
        /// </summary>
        static Func<ValidatableItem, ValidatableItem, DataBundle, bool> CanBeUsbHost
        {
            get
            {
                return VIFDefsHelperFunctions
                            .Or(VIFDefsHelperFunctions.IsOneOf(VIFId.Connector_Type,
                                                               new long[] { Value.TypeA, Value.TypeMicroAB }),
                                VIFDefsHelperFunctions.IsEqual(VIFId.Type_C_Can_Act_As_Host, 1));
            }
        }

        /// <summary>
        /// Host capable with Host_Supports_USB_Data equal to 1.
        /// </summary>
        static Func<ValidatableItem, ValidatableItem, DataBundle, bool> IsUsbHost
        {
            get
            {
                return VIFDefsHelperFunctions
                        .And(CanBeUsbHost,
                             VIFDefsHelperFunctions.IsEqual(VIFId.Host_Supports_USB_Data, 1L));
            }
        }

        /// <summary>
        /// A device-capable connector or flag, on a port whose Host_Is_Embedded is not 1.
        /// </summary>
        static Func<ValidatableItem, ValidatableItem, DataBundle, bool> IsUsbDevice
        {
            get
            {
                return VIFDefsHelperFunctions
                        .And(VIFDefsHelperFunctions.Or(
                                VIFDefsHelperFunctions.IsOneOf(VIFId.Connector_Type, new long[] { Value.TypeB, Value.TypeMicroAB }),
                                VIFDefsHelperFunctions.IsEqual(VIFId.Type_C_Can_Act_As_Device, 1L)),
                                VIFDefsHelperFunctions.Unequal(VIFId.Host_Is_Embedded, 1L));
            }
        }

        /// <summary>
        /// Counted product-wide by the two device-port rules below.
        /// </summary>
        static Func<ValidatableItem, ValidatableItem, DataBundle, bool> IsDeviceOnlyPort
        {
            get
            {
                return VIFDefsHelperFunctions
                        .Or(
                            TypeCDeviceOnly,            // If a Type-C port may only act as device
                            VIFDefsHelperFunctions.IsEqual(VIFId.Connector_Type, 1L));   // Or if it's a Micro-B port
            }
        }

        /// <summary>
        /// At least one port is an embedded host, and no port is device-only.
        /// </summary>
        static Func<ValidatableItem, ValidatableItem, DataBundle, bool> EmbeddedUsbHostHasNoDevicePorts
        {
            get
            {
                return VIFDefsHelperFunctions
                        .And(
                            VIFDefsHelperFunctions
                                .DataBundleCountGreaterThan(
                                    VIFDefsHelperFunctions.IsEqual(VIFId.Host_Is_Embedded, 1L),
                                    0L,
                                    1L,
                                    BundleId.Component,
                                    true,
                                    "where {0} is Set", VIFId.Host_Is_Embedded),
                            VIFDefsHelperFunctions
                                .DataBundleCountEqual(
                                    IsDeviceOnlyPort,
                                    0L,
                                    1L,
                                    BundleId.Component,
                                    true,
                                    "which are USB Devices"));
            }
        }

        /// <summary>
        /// No port is an embedded host, and fewer than two ports are device-only.
        /// </summary>
        static Func<ValidatableItem, ValidatableItem, DataBundle, bool> UsbDataDeviceHasOneDevicePort
        {
            get
            {
                return VIFDefsHelperFunctions
                        .And(
                            VIFDefsHelperFunctions
                                .DataBundleCountEqual(
                                    VIFDefsHelperFunctions.IsEqual(VIFId.Host_Is_Embedded, 1L),
                                    0L,
                                    1L,
                                    BundleId.Component,
                                    true,
                                    "where {0} is Set", VIFId.Host_Is_Embedded),
                            VIFDefsHelperFunctions
                                .DataBundleCountLessThan(
                                    IsDeviceOnlyPort,
                                    2L,
                                    1L,
                                    BundleId.Component,
                                    true,
                                    "which are USB Devices"));
            }
        }

        /// <summary>
        /// Passes if either rule holds; the message explains both when neither does.
        /// </summary>
        static Func<ValidatableItem, ValidatableItem, DataBundle, bool> UsbDataProductHasCorrectNumberOfDevicePorts
        {
            get
            {
                return VIFDefsHelperFunctions
                        .Or("A USB Data Device may have at most one port that may act as a device.\n"
                            + "If the Device is an embedded host (Host_Is_Embedded is set to YES), then "
                            + "it may not have any ports that may act as a device.",
                                EmbeddedUsbHostHasNoDevicePorts,
                                UsbDataDeviceHasOneDevicePort);
            }
        }

        /// <summary>
        /// PD types that can source power.
        /// </summary>
        static Func<ValidatableItem, ValidatableItem, DataBundle, bool> IsPdSource
        {
            get
            {
                return VIFDefsHelperFunctions
                        .IsOneOf(
                            VIFId.PD_Port_Type,
                            new long[] { Value.PdConsProv, Value.PdProvCons, Value.PdProv, Value.PdDRP });
            }
        }

        /// <summary>
        /// PD types that can sink power.
        /// </summary>
        static Func<ValidatableItem, ValidatableItem, DataBundle, bool> IsPdSink
        {
            get
            {
                return VIFDefsHelperFunctions
                        .IsOneOf(
                            VIFId.PD_Port_Type,
                            new long[] { Value.PdCons, Value.PdConsProv, Value.PdProvCons, Value.PdDRP });
            }
        }

        /// <summary>
        /// The port answers Discover Identity as UFP or as DFP.
        /// </summary>
        static Func<ValidatableItem, ValidatableItem, DataBundle, bool> RespondsDiscoverIdSop
        {
            get
            {
                return VIFDefsHelperFunctions.Or(
                    VIFDefsHelperFunctions.IsEqual(
                        VIFId.Responds_To_Discov_SOP_UFP, 1),
                    VIFDefsHelperFunctions.IsEqual(
                        VIFId.Responds_To_Discov_SOP_DFP, 1));
            }
        }

        /// <summary>
        /// The UFP product type equals the AMA value.
        /// </summary>
        static Func<ValidatableItem, ValidatableItem, DataBundle, bool> IsAma
        {
            get
            {
                return VIFDefsHelperFunctions.IsEqual(
                            VIFId.Product_Type_UFP_SOP, Value.PtAma);
            }
        }

        /// <summary>
        /// Sets the UV threshold maximum to 95% of the PDO voltage, keeping it at least the
        /// minimum. 5000 mV gives 4750; an unset voltage of -1 gives 0, since integer division
        /// truncates toward zero.
        /// </summary>
        static void UvThresholdValueTypeMaxCalc(ValidatableItem field)
        {
            var voltage         = (VIFFieldEdit) FindFieldById(VIFId.Src_PDO_Voltage, field.Container);
            var threshold       = (VIFFieldEdit) field;

            // Multiplying before dividing keeps the integer result exact for whole percentages.
            threshold.Max       = (voltage.NumericValue * 95) / 100;
            // Keeps Max at or above Min so the range stays usable.
            if (threshold.Max < threshold.Min)
            {
                threshold.Max   = threshold.Min;
            }
        }

        /// <summary>
        /// Sets the OC threshold minimum to the PDO's max current; 3000 mA gives a minimum of 3000.
        /// </summary>
        static void OcThresholdMinCalc(ValidatableItem field)
        {
            var current         = (VIFFieldEdit) FindFieldById(VIFId.Src_PDO_Max_Current, field.Container);
            ((VIFFieldEdit) field).Min  = current.NumericValue;
        }

        /// <summary>
        /// Returns a counter that, for an item, finds its router number and sums the multiplier
        /// over every component whose USB4_Router_Index equals it and that meets innerPred.
        /// </summary>
        static Func<ValidatableItem, long> PortsInRouterCount(
            Func<ValidatableItem, ValidatableItem, DataBundle, bool> innerPred = null,
            long multiplier = 1L)
        {
            return
                delegate(ValidatableItem item)
                {
                    var itemBundleInfo              = BundleInfo.Settings(item.BundleType);

                    // Inside a router bundle the router's own id is used; elsewhere it is the
                    // port's router index.
                    bool includeRouterId            = itemBundleInfo.HasLineage(BundleId.USB4RouterList);
                    VIFId indexId                   = VIFId.Unassigned;
                    if(includeRouterId)
                    {
                        indexId                     = VIFId.USB4_Router_ID;
                    }
                    else
                    {
                        indexId                     = VIFId.USB4_Router_Index;
                    }

                    // Found by searching upward from the item's container.
                    var routerIndexField            = (VIFFieldNumeric) GetItem(indexId, item.Container);

                    // Ports belong to this router when their index equals that number.
                    var inThisRouter                = VIFDefsHelperFunctions.IsEqual(VIFId.USB4_Router_Index, routerIndexField.NumericValue);

                    var countPred                   = innerPred == null ? inThisRouter : VIFDefsHelperFunctions.And(inThisRouter, innerPred);

                    bool allComponents              = true;
                    // allComponents is true, so ports in every component are counted.
                    return 
                        VIFDefsHelperFunctions.PredicateSum(
                            VIFDefsHelperFunctions.Incrementer(multiplier),
                            countPred,
                            BundleId.Component,
                            allComponents)(item);
                };
        }

        /// <summary>
        /// Counts the parents meeting pred, minus one if the item's container is fully constructed.
        /// </summary>
        static long CalcActiveParentBundles(
            ValidatableItem item,
            Func<ValidatableItem, ValidatableItem, DataBundle, bool> pred = null)
        {
            bool active             = item.Container.FullyConstructed;
            // A null pred counts every parent.
            var activeParentBundles = VIFDefsHelperFunctions.ParentCount(pred ?? VIFDefsHelperFunctions.AlwaysTrue, 1L)(item) - (active ? 1L : 0L);

            return activeParentBundles;
        }

        static Func<ValidatableItem, long> ActiveParentBundles(
            Func<ValidatableItem, ValidatableItem, DataBundle, bool> pred = null)
        {
            return
                delegate(ValidatableItem item)
                {
                    return CalcActiveParentBundles(item, pred == null ? VIFDefsHelperFunctions.AlwaysTrue : pred);
                };
        }


        /// <summary>
        /// Returns true, if the field's container has the specified bundle number.
        /// </summary>
        static Func<ValidatableItem, ValidatableItem, DataBundle, bool> ContainerIndexIs(int number)
        {
            // Returns whether the field's container has the given bundle number, adding a message
            // that shows the actual and expected numbers.
            return 
                delegate(ValidatableItem field, ValidatableItem caller, DataBundle container)
                {
                    // Compares bundle numbers, not list positions.
                    bool match  = field.Container.BundleNumber == number;
                    if(caller != null)
                    {
                        caller.AddDiagnosticMessage(
                            "Data Bundle Number for container = {0}. (checking for {1})",
                            match, false, false, field.Container.BundleNumber, number);
                    }

                    return match;
                };
        }

        /// <summary>
        /// Sets an unset VIF product type from the obsolete UUT device type: the cable value gives
        /// Cable, and any other value up to UutTypeCOnly gives a port product.
        /// </summary>
        public static void UpdateFromUutDeviceType(VIF vif)
        {
            // A product type already set is never overwritten.
            if(vif.VIF_Product_Type != -1L)
            {
                return;
            }

            ObsoleteVifFields field;
            if(!ObsoleteFieldValues.TryGetValue(ObsoleteVIFId.UUT_Device_Type, out field))
            {
                return;
            }

            if(field.NumericValue == -1L)
            {
                return;
            }

            // Values above UutTypeCOnly leave the product type unset.
            if(field.NumericValue > ObsoleteValue.UutTypeCOnly)
            {
                return;
            }

            // Only the cable value maps to Cable.
            vif.SetVifProductType(
                    field.NumericValue == ObsoleteValue.UutCable
                    ? Value.Cable          // Cable
                    : Value.PortProduct);  // Port
        }

        /// <summary>
        /// Any set, non-cable UUT device type makes the connector Type-C.
        /// </summary>
        static void OnLoadConnectorType(ValidatableItem field)
        {
            VIFFieldCombo connectorType = (VIFFieldCombo) field;

            ObsoleteVifFields dt;
            if(ObsoleteFieldValues.TryGetValue(ObsoleteVIFId.UUT_Device_Type, out dt))
            {
                // An unset or cable value leaves the connector as loaded.
                if(dt.NumericValue != -1L && dt.NumericValue != ObsoleteValue.UutCable)
                {
                    connectorType.NumericValue = Value.TypeC;
                }
            }
        }

        /// <summary>
        /// The obsolete type decides PD support: Type-C-only gives 0, every other set value gives
        /// 1.
        /// </summary>
        static void OnLoadUsbPdSupport(ValidatableItem field)
        {
            VIFFieldCombo usbPd     = (VIFFieldCombo) field;

            ObsoleteVifFields dt;
            if(ObsoleteFieldValues.TryGetValue(ObsoleteVIFId.UUT_Device_Type, out dt))
            {
                if(dt.NumericValue != -1L)
                {
                    // The cable value also gives 1.
                    if(dt.NumericValue == ObsoleteValue.UutTypeCOnly)
                    {
                        usbPd.NumericValue  = 0L;
                    }
                    else
                    {
                        usbPd.NumericValue  = 1L;
                    }
                }
            }
        }

        /// <summary>
        /// Copies the obsolete numeric value unchanged as the PD port type, except for unset,
        /// Type-C-only and cable.
        /// </summary>
        static void OnLoadPdPortType(ValidatableItem field)
        {
            VIFFieldCombo portType     = (VIFFieldCombo) field;

            ObsoleteVifFields dt;
            if(ObsoleteFieldValues.TryGetValue(ObsoleteVIFId.UUT_Device_Type, out dt))
            {
                // Those three values are not PD port types, so they are skipped.
                if(dt.NumericValue != -1L
                    && dt.NumericValue != ObsoleteValue.UutTypeCOnly
                    && dt.NumericValue != ObsoleteValue.UutCable)
                {
                    portType.NumericValue   = dt.NumericValue;
                }
            }
        }

        /// <summary>
        /// Converts an older total source power given in watts into this milliwatt field: 60
        /// becomes 60000.
        /// </summary>
        static void OnLoadProductTotalSourcePowerMw(ValidatableItem field)
        {
            VIFFieldEdit spField            = (VIFFieldEdit) field;

            ObsoleteVifFields totalPwrSrc;
            if(ObsoleteFieldValues.TryGetValue(ObsoleteVIFId.Product_Total_Source_Power, out totalPwrSrc))
            {
                if(totalPwrSrc.NumericValue != -1L)
                {
                    // Only the raw value is set here.
                    spField.RawValueFromVif = totalPwrSrc.NumericValue * 1000L;
                }
            }

            // Runs in every case, so the loaded raw value is always processed.
            spField.CalcFromRawInput();
        }

        /// <summary>
        /// Checks a power-as value in milliwatts: it must lie within the field's range, and be a
        /// multiple of 500 up to 10000 and of 1000 above. 7500 and 10000 pass; 12500 fails.
        /// </summary>
        static Func<VIFId, DataBundle, ValidatableItem, bool> PdPowerAsValidate =
        (powerAsId, data, caller) =>
        {
            var wattField       = (VIFFieldEdit) GetItem(powerAsId, data);

            var milliWatt       = wattField.NumericValue;
            bool valid          = false;

            // The range test comes first, so a multiple outside the range still fails.
            if(milliWatt < wattField.Min || milliWatt > wattField.Max)
            {
                valid       = false;
            }
            else if(milliWatt <= 10000)
            {
                // Up to 10000 inclusive the step is 500.
                valid       = milliWatt % 500 == 0;
            }
            else
            {
                valid       = milliWatt % 1000 == 0;
            }

            // The message is added with its third argument true, unlike the other checks here.
            if(caller != null)
            {
                caller.AddDiagnosticMessage(
                    "If the value is less than 10000, then it shall be a multiple of 500."
                        + " If the value is greater than 10000, then it shall be a multiple of 1000.",
                    valid, true, false, wattField, wattField.NumericValue);
            }

            return valid;
        };

        /// <summary>
        /// Formats one output line: four spaces per indent level, then "name:" padded so the value
        /// starts after column 53, then an optional "; comment" at column 100. A 10-character name
        /// gets 43 spaces. A name longer than 53 characters makes the space count negative and
        /// throws.
        /// </summary>
        public static string TextOutput(int indentCount, string name, string value, string comment)
        {
            string indents      = "";
            // Each indent level adds four spaces.
            for (int i = 0; i < indentCount; ++i)
            {
                indents += "    ";
            }

            // Counts characters of the name; the colon comes after the padding count.
            string spaces   = new string(' ', AlignValueColumn - name.Count());

            string nameAndValue = name + ":" + spaces + value;

            string commentPrefix = "";
            if(!string.IsNullOrEmpty(comment))
            {
                // The comment is placed at column AlignCommentColumn (100), measured without the
                // indent; if name plus value already reach column 100 it follows them directly.
                commentPrefix = new string(' ', 
                                Math.Max(0, AlignCommentColumn - nameAndValue.Count())) + "; ";
            }

            // Every line written is logged at the highest debug level.
            App.Log(
                string.Format(
                    "Writing text field {0}, value={1}, comment={2}.",
                    name, value, comment),
                LogLevel.DebugHigh,
                LogMsgBox.NoShow);

            // Each line ends with "\n" rather than the platform newline.
            return indents + nameAndValue + commentPrefix + comment + "\n";
        }
    }
}
