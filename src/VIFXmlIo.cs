using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using System.Windows;
using System.Collections.ObjectModel;
namespace XmlVifEditor
{
    /// <summary>
    /// Converts between the VIF object model and .vif XML. On write, it emits elements in schema
    /// order. On read, it validates the document, tells the user about problems, and builds
    /// components.
    /// </summary>
    public class VIFXmlIo
    {
        // This is the prefix used in .vif files to identify the VendorInfoFile namespace.
        // It must match the vif prefix registered with App.XmlHandler.NameSpaceManager
        // and used in the fully qualified names created in the CreateQualifiedNameCollection function.
        public const string TagPrefix = "vif";

        // This is the VendorInfoFile namespace as defined in the VendorInfoFile.xsd file used to validate XML input/output documents.
        public const string VifUri = "http://usb.org/VendorInfoFile.xsd";

        #region Schema Order Match

        // The lists below are used when writing VIF data to an XML file, to ensure that the data is written in an order that 
        // matches the VIF schema.  Whenever a data bundle is added, a new list needs to be added here. 
        public static readonly List<ValidatableId> SchemaOrderProduct = new List<ValidatableId>();
        /// <summary>
        /// These lists start empty and are filled in by the static constructor, which runs before
        /// any member of the class is first used.
        /// </summary>
        public static readonly List<ValidatableId> SchemaOrderComponent = new List<ValidatableId>();
        public static readonly List<ValidatableId> SchemaOrderUsb4Router = new List<ValidatableId>();
        public static readonly List<ValidatableId> SchemaOrderPcieEndpoint = new List<ValidatableId>();
        public static readonly List<ValidatableId> SchemaOrderSrcPdo = new List<ValidatableId>();
        public static readonly List<ValidatableId> SchemaOrderSnkPdo = new List<ValidatableId>();
        public static readonly List<ValidatableId> SchemaOrderSopSvid = new List<ValidatableId>();
        public static readonly List<ValidatableId> SchemaOrderSopSvidMode = new List<ValidatableId>();
        public static readonly List<ValidatableId> SchemaOrderCableSvid = new List<ValidatableId>();
        public static readonly List<ValidatableId> SchemaOrderCableSvidMode = new List<ValidatableId>();

        // Used to map from bundle ID (an enum) to the bundle name string in the VIF schema.
        public static readonly Dictionary<BundleId, string> DataBundleNames = new Dictionary<BundleId, string>
        {
            { BundleId.USB4RouterList, "Usb4Router" },
            { BundleId.PCIeEndpointList, "PCIeEndpoint" },
            { BundleId.SrcPdoList, "SrcPDO" },
            { BundleId.SnkPdoList, "SnkPDO" },
            { BundleId.SOPSVIDList, "SOPSVID" },
            { BundleId.SOPSVIDModeList, "SOPSVIDMode" },
            { BundleId.CableSVIDList, "CableSVID" },
            { BundleId.CableSVIDModeList, "CableSVIDMode" },
        };

        // Used to map from bundle ID (an enum) to the bundle schema order list defined above.
        public static readonly Dictionary<BundleId, List<ValidatableId>> DataBundleSchemaOrders = new Dictionary<BundleId, List<ValidatableId>>
        {
            { BundleId.USB4RouterList, SchemaOrderUsb4Router },
            { BundleId.PCIeEndpointList, SchemaOrderPcieEndpoint },
            { BundleId.SrcPdoList, SchemaOrderSrcPdo },
            { BundleId.SnkPdoList, SchemaOrderSnkPdo },
            { BundleId.SOPSVIDList, SchemaOrderSopSvid },
            { BundleId.SOPSVIDModeList, SchemaOrderSopSvidMode },
            { BundleId.CableSVIDList, SchemaOrderCableSvid },
            { BundleId.CableSVIDModeList, SchemaOrderCableSvidMode },
        };

        #endregion

        /// <summary>
        /// The order of Add calls here is the order elements are written in. It must follow the
        /// schema sequence, or validation of the saved file can fail. A BundleId entry writes a
        /// whole nested list at that position. Each id is used as a key into a component's
        /// validatables, so every id listed must exist there.
        /// </summary>
        static VIFXmlIo()
        {
            // Compose the Schema Order lists.
            SchemaOrderProduct.Add(new ValidatableId(VIFId.Product_VID));
            SchemaOrderProduct.Add(new ValidatableId(VIFId.USB4_Dock));
            SchemaOrderProduct.Add(new ValidatableId(VIFId.USB4_Num_Internal_Host_Controllers));
            SchemaOrderProduct.Add(new ValidatableId(VIFId.USB4_Num_PCIe_DN_Bridges));
            SchemaOrderProduct.Add(new ValidatableId(VIFId.USB4_Audio_Supported));
            SchemaOrderProduct.Add(new ValidatableId(VIFId.USB4_HID_Supported));
            SchemaOrderProduct.Add(new ValidatableId(VIFId.USB4_Printer_Supported));
            SchemaOrderProduct.Add(new ValidatableId(VIFId.USB4_Mass_Storage_Supported));
            SchemaOrderProduct.Add(new ValidatableId(VIFId.USB4_Video_Supported));
            SchemaOrderProduct.Add(new ValidatableId(VIFId.USB4_Comms_Networking_Supported));
            SchemaOrderProduct.Add(new ValidatableId(VIFId.USB4_Media_Transfer_Protocol_Supported));
            SchemaOrderProduct.Add(new ValidatableId(VIFId.USB4_Smart_Card_Supported));
            SchemaOrderProduct.Add(new ValidatableId(VIFId.USB4_Still_Image_Capture_Supported));
            SchemaOrderProduct.Add(new ValidatableId(VIFId.USB4_Monitor_Device_Supported));
            // The router list follows the product scalars, and each router nests its own PCIe
            // endpoint list (entry 101).
            SchemaOrderProduct.Add(new ValidatableId(BundleId.USB4RouterList));

            SchemaOrderUsb4Router.Add(new ValidatableId(VIFId.USB4_Router_ID));
            SchemaOrderUsb4Router.Add(new ValidatableId(VIFId.USB4_Silicon_VID));
            SchemaOrderUsb4Router.Add(new ValidatableId(VIFId.USB4_Num_Lane_Adapters));
            SchemaOrderUsb4Router.Add(new ValidatableId(VIFId.USB4_Num_USB3_DN_Adapters));
            SchemaOrderUsb4Router.Add(new ValidatableId(VIFId.USB4_Num_DP_IN_Adapters));
            SchemaOrderUsb4Router.Add(new ValidatableId(VIFId.USB4_Num_DP_OUT_Adapters));
            SchemaOrderUsb4Router.Add(new ValidatableId(VIFId.USB4_Num_PCIe_DN_Adapters));
            SchemaOrderUsb4Router.Add(new ValidatableId(VIFId.USB4_TBT3_Not_Supported));
            SchemaOrderUsb4Router.Add(new ValidatableId(VIFId.USB4_PCIe_Wake_Supported));
            SchemaOrderUsb4Router.Add(new ValidatableId(VIFId.USB4_USB3_Wake_Supported));
            SchemaOrderUsb4Router.Add(new ValidatableId(VIFId.USB4_Num_Unused_Adapters));
            SchemaOrderUsb4Router.Add(new ValidatableId(VIFId.USB4_TBT3_VID));
            SchemaOrderUsb4Router.Add(new ValidatableId(VIFId.USB4_PCIe_Switch_Vendor_ID));
            SchemaOrderUsb4Router.Add(new ValidatableId(VIFId.USB4_PCIe_Switch_Device_ID));
            SchemaOrderUsb4Router.Add(new ValidatableId(VIFId.USB4_Num_PCIe_Endpoints));
            SchemaOrderUsb4Router.Add(new ValidatableId(BundleId.PCIeEndpointList));

            SchemaOrderPcieEndpoint.Add(new ValidatableId(VIFId.USB4_PCIe_Endpoint_Vendor_ID));
            SchemaOrderPcieEndpoint.Add(new ValidatableId(VIFId.USB4_PCIe_Endpoint_Device_ID));
            SchemaOrderPcieEndpoint.Add(new ValidatableId(VIFId.USB4_PCIe_Endpoint_Class_Code));

            SchemaOrderComponent.Add(new ValidatableId(VIFId.Port_Label));
            SchemaOrderComponent.Add(new ValidatableId(VIFId.Connector_Type));
            SchemaOrderComponent.Add(new ValidatableId(VIFId.USB4_Supported));
            SchemaOrderComponent.Add(new ValidatableId(VIFId.USB4_Router_Index));
            SchemaOrderComponent.Add(new ValidatableId(VIFId.USB_PD_Support));
            SchemaOrderComponent.Add(new ValidatableId(VIFId.PD_Port_Type));
            SchemaOrderComponent.Add(new ValidatableId(VIFId.Type_C_State_Machine));
            SchemaOrderComponent.Add(new ValidatableId(VIFId.Port_Battery_Powered));
            SchemaOrderComponent.Add(new ValidatableId(VIFId.BC_1_2_Support));
            SchemaOrderComponent.Add(new ValidatableId(VIFId.PD_Specification_Revision));
            SchemaOrderComponent.Add(new ValidatableId(VIFId.SOP_Capable));
            SchemaOrderComponent.Add(new ValidatableId(VIFId.SOP_P_Capable));
            SchemaOrderComponent.Add(new ValidatableId(VIFId.SOP_PP_Capable));
            SchemaOrderComponent.Add(new ValidatableId(VIFId.SOP_P_Debug_Capable));
            SchemaOrderComponent.Add(new ValidatableId(VIFId.SOP_PP_Debug_Capable));
            SchemaOrderComponent.Add(new ValidatableId(VIFId.Manufacturer_Info_Supported_Port));
            SchemaOrderComponent.Add(new ValidatableId(VIFId.Manufacturer_Info_VID_Port));
            SchemaOrderComponent.Add(new ValidatableId(VIFId.Manufacturer_Info_PID_Port));
            SchemaOrderComponent.Add(new ValidatableId(VIFId.USB_Comms_Capable));
            SchemaOrderComponent.Add(new ValidatableId(VIFId.DR_Swap_To_DFP_Supported));
            SchemaOrderComponent.Add(new ValidatableId(VIFId.DR_Swap_To_UFP_Supported));
            SchemaOrderComponent.Add(new ValidatableId(VIFId.Unconstrained_Power));
            SchemaOrderComponent.Add(new ValidatableId(VIFId.VCONN_Swap_To_On_Supported));
            SchemaOrderComponent.Add(new ValidatableId(VIFId.VCONN_Swap_To_Off_Supported));
            SchemaOrderComponent.Add(new ValidatableId(VIFId.Responds_To_Discov_SOP_UFP));
            SchemaOrderComponent.Add(new ValidatableId(VIFId.Responds_To_Discov_SOP_DFP));
            SchemaOrderComponent.Add(new ValidatableId(VIFId.Attempts_Discov_SOP));
            SchemaOrderComponent.Add(new ValidatableId(VIFId.Chunking_Implemented_SOP));
            SchemaOrderComponent.Add(new ValidatableId(VIFId.Unchunked_Extended_Messages_Supported));
            SchemaOrderComponent.Add(new ValidatableId(VIFId.Security_Msgs_Supported_SOP));
            SchemaOrderComponent.Add(new ValidatableId(VIFId.Num_Fixed_Batteries));
            SchemaOrderComponent.Add(new ValidatableId(VIFId.Num_Swappable_Battery_Slots));
            SchemaOrderComponent.Add(new ValidatableId(VIFId.Type_C_Can_Act_As_Host));
            SchemaOrderComponent.Add(new ValidatableId(VIFId.Type_C_Can_Act_As_Device));
            SchemaOrderComponent.Add(new ValidatableId(VIFId.Type_C_Implements_Try_SRC));
            SchemaOrderComponent.Add(new ValidatableId(VIFId.Type_C_Implements_Try_SNK));
            SchemaOrderComponent.Add(new ValidatableId(VIFId.Type_C_Supports_Audio_Accessory));
            SchemaOrderComponent.Add(new ValidatableId(VIFId.Type_C_Supports_VCONN_Powered_Accessory));
            SchemaOrderComponent.Add(new ValidatableId(VIFId.Type_C_Is_VCONN_Powered_Accessory));
            SchemaOrderComponent.Add(new ValidatableId(VIFId.Type_C_Is_Debug_Target_SRC));
            SchemaOrderComponent.Add(new ValidatableId(VIFId.Type_C_Is_Debug_Target_SNK));
            SchemaOrderComponent.Add(new ValidatableId(VIFId.Captive_Cable));
            SchemaOrderComponent.Add(new ValidatableId(VIFId.RP_Value));
            SchemaOrderComponent.Add(new ValidatableId(VIFId.Type_C_Port_On_Hub));
            SchemaOrderComponent.Add(new ValidatableId(VIFId.Type_C_Power_Source));
            SchemaOrderComponent.Add(new ValidatableId(VIFId.Type_C_Sources_VCONN));
            SchemaOrderComponent.Add(new ValidatableId(VIFId.Type_C_Is_Alt_Mode_Controller));
            SchemaOrderComponent.Add(new ValidatableId(VIFId.Type_C_Is_Alt_Mode_Adapter));
            SchemaOrderComponent.Add(new ValidatableId(VIFId.USB4_Max_Speed));
            SchemaOrderComponent.Add(new ValidatableId(VIFId.USB4_DFP_Supported));
            SchemaOrderComponent.Add(new ValidatableId(VIFId.USB4_UFP_Supported));
            SchemaOrderComponent.Add(new ValidatableId(VIFId.USB4_USB3_Tunneling_Supported));
            SchemaOrderComponent.Add(new ValidatableId(VIFId.USB4_DP_Tunneling_Supported));
            SchemaOrderComponent.Add(new ValidatableId(VIFId.USB4_PCIe_Tunneling_Supported));
            SchemaOrderComponent.Add(new ValidatableId(VIFId.USB4_TBT3_Compatibility_Supported));
            SchemaOrderComponent.Add(new ValidatableId(VIFId.USB4_CL1_State_Supported));
            SchemaOrderComponent.Add(new ValidatableId(VIFId.USB4_CL2_State_Supported));
            SchemaOrderComponent.Add(new ValidatableId(VIFId.USB4_Num_Retimers));
            SchemaOrderComponent.Add(new ValidatableId(VIFId.USB4_DP_Bit_Rate));
            SchemaOrderComponent.Add(new ValidatableId(VIFId.USB4_Num_DP_Lanes));
            SchemaOrderComponent.Add(new ValidatableId(VIFId.USB4_Lane_0_Adapter));
            SchemaOrderComponent.Add(new ValidatableId(VIFId.Host_Supports_USB_Data));
            SchemaOrderComponent.Add(new ValidatableId(VIFId.Host_Speed));
            SchemaOrderComponent.Add(new ValidatableId(VIFId.Host_Contains_Captive_Retimer));
            SchemaOrderComponent.Add(new ValidatableId(VIFId.Host_Truncates_DP_For_tDHPResponse));
            SchemaOrderComponent.Add(new ValidatableId(VIFId.Host_Gen1x1_tLinkTurnaround));
            SchemaOrderComponent.Add(new ValidatableId(VIFId.Host_Gen2x1_tLinkTurnaround));
            SchemaOrderComponent.Add(new ValidatableId(VIFId.Host_Is_Embedded));
            SchemaOrderComponent.Add(new ValidatableId(VIFId.Host_Suspend_Supported));
            SchemaOrderComponent.Add(new ValidatableId(VIFId.Is_DFP_On_Hub));
            SchemaOrderComponent.Add(new ValidatableId(VIFId.Hub_Port_Number));
            SchemaOrderComponent.Add(new ValidatableId(VIFId.Device_Supports_USB_Data));
            SchemaOrderComponent.Add(new ValidatableId(VIFId.Device_Speed));
            SchemaOrderComponent.Add(new ValidatableId(VIFId.Device_Contains_Captive_Retimer));
            SchemaOrderComponent.Add(new ValidatableId(VIFId.Device_Truncates_DP_For_tDHPResponse));
            SchemaOrderComponent.Add(new ValidatableId(VIFId.Device_Gen1x1_tLinkTurnaround));
            SchemaOrderComponent.Add(new ValidatableId(VIFId.Device_Gen2x1_tLinkTurnaround));
            SchemaOrderComponent.Add(new ValidatableId(VIFId.BC_1_2_Charging_Port_Type));
            SchemaOrderComponent.Add(new ValidatableId(VIFId.PD_Power_As_Source));
            SchemaOrderComponent.Add(new ValidatableId(VIFId.USB_Suspend_May_Be_Cleared));
            SchemaOrderComponent.Add(new ValidatableId(VIFId.Sends_Pings));
            SchemaOrderComponent.Add(new ValidatableId(VIFId.FR_Swap_Type_C_Current_Capability_As_Initial_Sink));
            SchemaOrderComponent.Add(new ValidatableId(VIFId.Master_Port));
            SchemaOrderComponent.Add(new ValidatableId(VIFId.Num_Src_PDOs));
            SchemaOrderComponent.Add(new ValidatableId(VIFId.PD_OC_Protection));
            SchemaOrderComponent.Add(new ValidatableId(VIFId.PD_OCP_Method));
            // The source PDO list sits between the source-side scalars and PD_Power_As_Sink,
            // matching the schema position.
            SchemaOrderComponent.Add(new ValidatableId(BundleId.SrcPdoList));
            SchemaOrderComponent.Add(new ValidatableId(VIFId.PD_Power_As_Sink));
            SchemaOrderComponent.Add(new ValidatableId(VIFId.No_USB_Suspend_May_Be_Set));
            SchemaOrderComponent.Add(new ValidatableId(VIFId.GiveBack_May_Be_Set));
            SchemaOrderComponent.Add(new ValidatableId(VIFId.Higher_Capability_Set));
            SchemaOrderComponent.Add(new ValidatableId(VIFId.FR_Swap_Reqd_Type_C_Current_As_Initial_Source));
            SchemaOrderComponent.Add(new ValidatableId(VIFId.Num_Snk_PDOs));
            SchemaOrderComponent.Add(new ValidatableId(BundleId.SnkPdoList));
            SchemaOrderComponent.Add(new ValidatableId(VIFId.Accepts_PR_Swap_As_Src));
            SchemaOrderComponent.Add(new ValidatableId(VIFId.Accepts_PR_Swap_As_Snk));
            SchemaOrderComponent.Add(new ValidatableId(VIFId.Requests_PR_Swap_As_Src));
            SchemaOrderComponent.Add(new ValidatableId(VIFId.Requests_PR_Swap_As_Snk));
            SchemaOrderComponent.Add(new ValidatableId(VIFId.FR_Swap_Supported_As_Initial_Sink));
            SchemaOrderComponent.Add(new ValidatableId(VIFId.XID_SOP));
            SchemaOrderComponent.Add(new ValidatableId(VIFId.Data_Capable_As_USB_Host_SOP));
            SchemaOrderComponent.Add(new ValidatableId(VIFId.Data_Capable_As_USB_Device_SOP));
            SchemaOrderComponent.Add(new ValidatableId(VIFId.Product_Type_UFP_SOP));
            SchemaOrderComponent.Add(new ValidatableId(VIFId.Product_Type_DFP_SOP));
            SchemaOrderComponent.Add(new ValidatableId(VIFId.DFP_VDO_Port_Number));
            SchemaOrderComponent.Add(new ValidatableId(VIFId.Modal_Operation_Supported_SOP));
            SchemaOrderComponent.Add(new ValidatableId(VIFId.USB_VID_SOP));
            SchemaOrderComponent.Add(new ValidatableId(VIFId.PID_SOP));
            SchemaOrderComponent.Add(new ValidatableId(VIFId.bcdDevice_SOP));
            SchemaOrderComponent.Add(new ValidatableId(VIFId.SVID_Fixed_SOP));
            SchemaOrderComponent.Add(new ValidatableId(VIFId.Num_SVIDs_Min_SOP));
            SchemaOrderComponent.Add(new ValidatableId(VIFId.Num_SVIDs_Max_SOP));
            SchemaOrderComponent.Add(new ValidatableId(BundleId.SOPSVIDList));
            SchemaOrderComponent.Add(new ValidatableId(VIFId.AMA_HW_Vers));
            SchemaOrderComponent.Add(new ValidatableId(VIFId.AMA_FW_Vers));
            SchemaOrderComponent.Add(new ValidatableId(VIFId.AMA_VCONN_Reqd));
            SchemaOrderComponent.Add(new ValidatableId(VIFId.AMA_VCONN_Power));
            SchemaOrderComponent.Add(new ValidatableId(VIFId.AMA_VBUS_Reqd));
            SchemaOrderComponent.Add(new ValidatableId(VIFId.AMA_Superspeed_Support));
            SchemaOrderComponent.Add(new ValidatableId(VIFId.Product_Total_Source_Power_mW));
            SchemaOrderComponent.Add(new ValidatableId(VIFId.Port_Source_Power_Type));
            SchemaOrderComponent.Add(new ValidatableId(VIFId.Port_Source_Power_Gang));
            SchemaOrderComponent.Add(new ValidatableId(VIFId.Port_Source_Power_Gang_Max_Power));
            SchemaOrderComponent.Add(new ValidatableId(VIFId.XID));
            SchemaOrderComponent.Add(new ValidatableId(VIFId.Data_Capable_As_USB_Host));
            SchemaOrderComponent.Add(new ValidatableId(VIFId.Data_Capable_As_USB_Device));
            SchemaOrderComponent.Add(new ValidatableId(VIFId.Product_Type));
            SchemaOrderComponent.Add(new ValidatableId(VIFId.Modal_Operation_Supported));
            SchemaOrderComponent.Add(new ValidatableId(VIFId.USB_VID));
            SchemaOrderComponent.Add(new ValidatableId(VIFId.PID));
            SchemaOrderComponent.Add(new ValidatableId(VIFId.bcdDevice));
            SchemaOrderComponent.Add(new ValidatableId(VIFId.Cable_HW_Vers));
            SchemaOrderComponent.Add(new ValidatableId(VIFId.Cable_FW_Vers));
            SchemaOrderComponent.Add(new ValidatableId(VIFId.Type_C_To_Type_A_B_C));
            SchemaOrderComponent.Add(new ValidatableId(VIFId.Type_C_To_Type_C_Capt_Vdm_V2));
            SchemaOrderComponent.Add(new ValidatableId(VIFId.Type_C_To_Plug_Receptacle));
            SchemaOrderComponent.Add(new ValidatableId(VIFId.Cable_Latency));
            SchemaOrderComponent.Add(new ValidatableId(VIFId.Cable_Termination_Type));
            SchemaOrderComponent.Add(new ValidatableId(VIFId.VBUS_Through_Cable));
            SchemaOrderComponent.Add(new ValidatableId(VIFId.Cable_VBUS_Current));
            SchemaOrderComponent.Add(new ValidatableId(VIFId.Cable_SOP_PP_Controller));
            SchemaOrderComponent.Add(new ValidatableId(VIFId.Cable_Superspeed_Support));
            SchemaOrderComponent.Add(new ValidatableId(VIFId.Max_VBUS_Voltage_Vdm_V2));
            SchemaOrderComponent.Add(new ValidatableId(VIFId.Manufacturer_Info_Supported));
            SchemaOrderComponent.Add(new ValidatableId(VIFId.Manufacturer_Info_VID));
            SchemaOrderComponent.Add(new ValidatableId(VIFId.Manufacturer_Info_PID));
            SchemaOrderComponent.Add(new ValidatableId(VIFId.Chunking_Implemented));
            SchemaOrderComponent.Add(new ValidatableId(VIFId.Security_Msgs_Supported));
            SchemaOrderComponent.Add(new ValidatableId(VIFId.SVID_Fixed));
            SchemaOrderComponent.Add(new ValidatableId(VIFId.Cable_Num_SVIDs_Min));
            SchemaOrderComponent.Add(new ValidatableId(VIFId.Cable_Num_SVIDs_Max));
            SchemaOrderComponent.Add(new ValidatableId(BundleId.CableSVIDList));
            SchemaOrderComponent.Add(new ValidatableId(VIFId.Retimer_Type));
            SchemaOrderComponent.Add(new ValidatableId(VIFId.Repeater_Two_Type));

            SchemaOrderSrcPdo.Add(new ValidatableId(VIFId.Src_PDO_Supply_Type));
            SchemaOrderSrcPdo.Add(new ValidatableId(VIFId.Src_PDO_Peak_Current));
            SchemaOrderSrcPdo.Add(new ValidatableId(VIFId.Src_PDO_Voltage));
            SchemaOrderSrcPdo.Add(new ValidatableId(VIFId.Src_PDO_Max_Current));
            SchemaOrderSrcPdo.Add(new ValidatableId(VIFId.Src_PDO_Min_Voltage));
            SchemaOrderSrcPdo.Add(new ValidatableId(VIFId.Src_PDO_Max_Voltage));
            SchemaOrderSrcPdo.Add(new ValidatableId(VIFId.Src_PDO_Max_Power));
            SchemaOrderSrcPdo.Add(new ValidatableId(VIFId.Src_PD_OCP_OC_Debounce));
            SchemaOrderSrcPdo.Add(new ValidatableId(VIFId.Src_PD_OCP_OC_Threshold));
            SchemaOrderSrcPdo.Add(new ValidatableId(VIFId.Src_PD_OCP_UV_Debounce));
            SchemaOrderSrcPdo.Add(new ValidatableId(VIFId.Src_PD_OCP_UV_Threshold_Type));
            SchemaOrderSrcPdo.Add(new ValidatableId(VIFId.Src_PD_OCP_UV_Threshold));

            SchemaOrderSnkPdo.Add(new ValidatableId(VIFId.Snk_PDO_Supply_Type));
            SchemaOrderSnkPdo.Add(new ValidatableId(VIFId.Snk_PDO_Voltage));
            SchemaOrderSnkPdo.Add(new ValidatableId(VIFId.Snk_PDO_Op_Power));
            SchemaOrderSnkPdo.Add(new ValidatableId(VIFId.Snk_PDO_Min_Voltage));
            SchemaOrderSnkPdo.Add(new ValidatableId(VIFId.Snk_PDO_Max_Voltage));
            SchemaOrderSnkPdo.Add(new ValidatableId(VIFId.Snk_PDO_Op_Current));

            SchemaOrderSopSvid.Add(new ValidatableId(VIFId.SVID_SOP));
            SchemaOrderSopSvid.Add(new ValidatableId(VIFId.SVID_Modes_Fixed_SOP));
            SchemaOrderSopSvid.Add(new ValidatableId(VIFId.SVID_Num_Modes_Min_SOP));
            SchemaOrderSopSvid.Add(new ValidatableId(VIFId.SVID_Num_Modes_Max_SOP));
            // SOP SVID entries nest their mode list last, and the cable SVID list below does the
            // same.
            SchemaOrderSopSvid.Add(new ValidatableId(BundleId.SOPSVIDModeList));

            SchemaOrderSopSvidMode.Add(new ValidatableId(VIFId.SVID_Mode_Enter_SOP));
            SchemaOrderSopSvidMode.Add(new ValidatableId(VIFId.SVID_Mode_Recog_Mask_SOP));
            SchemaOrderSopSvidMode.Add(new ValidatableId(VIFId.SVID_Mode_Recog_Value_SOP));

            SchemaOrderCableSvid.Add(new ValidatableId(VIFId.SVID));
            SchemaOrderCableSvid.Add(new ValidatableId(VIFId.SVID_Modes_Fixed));
            SchemaOrderCableSvid.Add(new ValidatableId(VIFId.SVID_Num_Modes_Min));
            SchemaOrderCableSvid.Add(new ValidatableId(VIFId.SVID_Num_Modes_Max));
            SchemaOrderCableSvid.Add(new ValidatableId(BundleId.CableSVIDModeList));

            SchemaOrderCableSvidMode.Add(new ValidatableId(VIFId.SVID_Mode_Enter));
            SchemaOrderCableSvidMode.Add(new ValidatableId(VIFId.SVID_Mode_Recog_Mask));
            SchemaOrderCableSvidMode.Add(new ValidatableId(VIFId.SVID_Mode_Recog_Value));
        }

        /// <summary>
        /// Converts the contents of a VIF structured file (.vif) into an XmlDocument wrapper for processing.
        /// Must be a valid stream of XML, with "vif" namespace matching the convention used in this class
        /// (the class file creates XmlElements using this namespace in the Generate method).
        /// </summary>
        /// <param name="contents">In-memory string buffer of the loaded XML encoded Vendor Information File samples</param>
        /// <returns>XmlDocument wrapper of input, or null if input is not valid XML</returns>
        public static XmlDocument GetXmlDocument(string contents, out string errorMessage, out XmlHandler.LoadStatus status, string originLabel = null)
        {
            // Log open mode is started before the load and stopped in finally, so it ends even if
            // loading throws.
            try
            {
                App.StartLogOpenMode();
                return App.XmlHandler.LoadVendorInfoFile(contents, out errorMessage, out status, originLabel);
            }
            finally
            {
                App.StopLogOpenMode();
            }
        }


        /// <summary>
        /// A helper function to create an output text element in an XML document.
        /// Note that the remaining XML elements are created
        /// in-line by the Generate function below, and should be cut into the same form as these
        /// functions if any more are needed.
        /// </summary>
        /// <param name="parent">XmlElement container for the new element</param>
        /// <param name="name">Union level Name for the new element</param>
        /// <param name="value">Value of the element being added, aZero value indicates a No.</param>
        static void AddTextElement(XmlElement parent, String name, Object value)
        {
            // An empty name logs and returns without adding anything.
            if (String.IsNullOrEmpty(name))
            {
                App.Log("No XML element name provided: XML element created.", LogLevel.Normal, LogMsgBox.NoShow);
                return;
            }
            else if (value == null)
            {
                // A null value is skipped rather than written as empty text.
                App.Log(String.Format("NULL string value: element {0} not added.", name), LogLevel.DebugHigh, LogMsgBox.NoShow);
                return;
            }
            else if (String.IsNullOrEmpty(String.IsNullOrEmpty(value.ToString()) ? String.Empty : (value.ToString()).Trim()))
            {
                App.Log(String.Format("\"{0}\" is not a valid string value: element {1} not added.", value.ToString(), name), LogLevel.DebugHigh, LogMsgBox.NoShow);
                return;
            }

            // The element is created in VifUri with no prefix, so it takes the default namespace
            // declared on the root. Readers find it through the "vif" prefix mapped to the same
            // URI.
            XmlElement e = parent.OwnerDocument.CreateElement(name, VifUri);
            e.InnerText = value.ToString();
            parent.AppendChild(e);
            App.Log(String.Format("Added text element: name={0}, content='{1}'.",name, value), LogLevel.DebugHigh, LogMsgBox.NoShow);
        }
        
        /// <summary>
        /// Helper function to add a numeric element to an XML device node.
        /// These elements contain a number, and may have an innertext comment if necessary.
        /// </summary>
        /// <param name="parent">XmlElement container for the new element</param>
        /// <param name="name">Union level Name for the new element</param>
        /// <param name="option">Value and labeling for the new element, one corresponds to yes</param>
        static void AddNumericElement(XmlElement parent, String name, NumericOption option)
        {
            // Unpacks the option into its numeric value and label text.
            AddNumericElement(parent, name, option.Value, option.LabelText);
        }

        /// <summary>
        /// Helper function to add a numeric element to an XML device node.
        /// These elements contain a number, and may have an innertext comment if necessary.
        /// </summary>
        /// <param name="parent">XmlElement container for the new element</param>
        /// <param name="name">Union level Name for the new element</param>
        /// <param name="value">Numeric value of the element being added.</param>
        /// <param name="innerText">Optional comment regarding the element</param>
        static void AddNumericElement(XmlElement parent, String name, long value, string innerText = "")
        {
            // Without a name no element is created, and the value is lost silently apart from the
            // log entry.
            if (String.IsNullOrEmpty(name))
            {
                App.Log("No name provided: no element created.", LogLevel.Normal, LogMsgBox.NoShow);
                return;
            }

            // A numeric element carries its number in the "value" attribute and an optional human
            // label as inner text. Only the attribute is read back by ReadNumber.
            XmlElement e = parent.OwnerDocument.CreateElement(name, VifUri);
            if (!String.IsNullOrEmpty(innerText))
            {
                e.InnerText = innerText;
            }

            // The attribute is created without a namespace. ReadNumber looks up the plain name
            // "value", so the two must stay unqualified together.
            XmlAttribute a = parent.OwnerDocument.CreateAttribute("value");
            a.InnerText = value.ToString();
            e.Attributes.Append(a);
            parent.AppendChild(e);
            App.Log(String.Format("Added numeric element: name={0}, content='{1}', comment=\"{2}\".", name, value, innerText), LogLevel.DebugHigh, LogMsgBox.NoShow);
        }

        /// <summary>
        /// Adds an element to the org.usb-if._1.1.vendorinfofile set.
        /// </summary>
        /// <param name="parent">Containing XmlElement</param>
        /// <param name="name">Element name</param>
        static XmlElement AddElement(XmlElement parent, String name)
        {
            // Returns null for an empty name. Callers that add children must check for null, as
            // WriteVersionInfo does.
            if (String.IsNullOrEmpty(name))
            {
                App.Log("No name provided: no element created.", LogLevel.Normal, LogMsgBox.NoShow);
                return null;
            }
            XmlElement e = parent.OwnerDocument.CreateElement(name, VifUri);
            parent.AppendChild(e);
            App.Log(String.Format("Added element: name={0}.", name), LogLevel.DebugHigh, LogMsgBox.NoShow);
            return e;
        }


        /// <summary>
        /// Write file version information to VIF file.
        /// </summary>
        /// <param name="vif">Root XML element to add the version information to</param>
        static void WriteVersionInfo(XmlDocument doc, XmlElement vif)
        {
            // Update file version information.
            App.UpdateDocVersionNumbers();

            // Record specification version for this file.
            AddTextElement(vif, "VIF_Specification", App.DocSpecificationVersion);

            // Add information for this application.
            XmlElement vifApp = AddElement(vif, "VIF_App");
            // A null return from AddElement means no VIF_App container exists, so its children are
            // skipped.
            if (vifApp != null)
            {
                AddTextElement(vifApp, "Vendor", App.AppVendor);
                AddTextElement(vifApp, "Name", App.AppName);
                AddTextElement(vifApp, "Version", App.AppVersion);
            }
        }

        /// <summary>
        /// Converts the given (Viewlevel) VIF into an XmlDocument, to be serialized as a .vif file.
        /// </summary>
        /// <param name="vif">VIF whose data is to be written in XML document</param>
        /// <param name="componentNumber">Zero-based if set to specific component, -1 to exclude Product area</param>
        public static XmlDocument GenerateXmlOutput(VIF vif, int componentNumber = -1)
        {
            // Note:  The goal is to leave the validatables in the same order as they are in the product table definitions at the top of VIFDefs.cs.
            //        This order also matches the order of the columns in the VIF XSD.  To do this, the list of attributes can be typed here in 
            //        the order that they appear in the XSD file.

            try
            {
                //-------------------------------------------------
                // Repare the XML document and its namespaces.
                //-------------------------------------------------
                XmlDocument doc = new XmlDocument();
                XmlNamespaceManager nsmgr = new XmlNamespaceManager(doc.NameTable);
                nsmgr.AddNamespace("", VifUri); // Make document default.
                XmlDeclaration xmldecl = doc.CreateXmlDeclaration("1.0", "utf-8", null);
                // The root VIF element is created in VifUri with an empty prefix, which makes
                // VifUri the document's default namespace.
                XmlElement root = doc.CreateElement("", "VIF", VifUri);
                doc.AppendChild(root);
                // The declaration is inserted ahead of the root so that it is the first node of
                // the document.
                doc.InsertBefore(xmldecl, root);

                // Record software version information for output file.
                WriteVersionInfo(doc, root);


                //----------------------------------------------
                // Write viewlevel edit fields.
                //----------------------------------------------

                AddTextElement(root, "Vendor_Name", vif.Vendor_Name);
                AddTextElement(root, "Model_Part_Number", vif.Model_Part_Number);
                AddTextElement(root, "Product_Revision", vif.Product_Revision);
                AddTextElement(root, "TID", vif.TID);


                //----------------------------------------------
                // Write Product results to XML document
                //----------------------------------------------
                if (VIF.IsValidVifProductType(vif.VIF_Product_Type))
                {
                    // Add Product Type.
                    AddNumericElement(root, "VIF_Product_Type", VifViewModel.VIF_Product_Type_List[(int)vif.VIF_Product_Type]);

                    // Certification Type (may apply to either product or component item).
                    VIFField src;
                    // Certification_Type is held in component 0 but written at VIF root level,
                    // before Product. It is written only when it is required and not empty.
                    if (vif.Components.Count > 0 && vif.Components[0].TryGetValue(VIFId.Certification_Type, out src) && src.IsRequired(false) && !src.IsEmpty())
                    {
                        src.AppendToXml(root);
                    }

                    // Product (the schema uses product-level singular in declarations so begin with uppercase)
                    XmlElement Product = AddElement(root, "Product");
                    foreach (ValidatableId id in SchemaOrderProduct)
                    {
                        // With no components there is nothing to read product values from. The
                        // Product element is still added, but it stays empty.
                        if (vif.Components.Count < 1)
                        {
                            break;
                        }

                        App.Log(string.Format("About to write to XML: {0} (Product level).", id), LogLevel.DebugHigh, LogMsgBox.NoShow);
                        // Product-level values always come from component 0, which owns them after
                        // loading.
                        ValidatableItem item = vif.Components[0].Validatables[id];
                        // Product items are written whenever they are required. Unlike component
                        // items, they have no IsEmpty check.
                        if (item.IsRequired(false))
                        {
                            item.AppendToXml(Product);
                        }
                    }


                    //----------------------------------------------
                    // Write Component results to XML document
                    // (repeated for each Port/Component being edited).
                    //----------------------------------------------
                    for (int x = 0; x < vif.Components.Count; ++x)
                    {
                        // -1 writes every component; any other value writes only the component at
                        // that zero-based index. The Product section above is written in either
                        // case.
                        if (componentNumber == -1 || componentNumber == x)
                        {
                            XmlElement Component = AddElement(root, "Component");
                            foreach (ValidatableId id in SchemaOrderComponent)
                            {
                                App.Log(string.Format("About to write to XML: {0} (Component {1}).", id, x), LogLevel.DebugHigh, LogMsgBox.NoShow);
                                
                                // SchemaOrderComponent fixes the element order inside each
                                // Component so the output follows the schema sequence.
                                ValidatableItem item = vif.Components[x].Items[id];
                                // Items that are not required, or that are empty, are left out of
                                // the Component entirely.
                                if (item.IsRequired(false) && !item.IsEmpty())
                                {
                                    item.AppendToXml(Component);
                                }
                            }
                        }
                    }
                }

                // If the product type is not valid, the document holds only version info and the
                // four view-level text fields.
                return doc;
            }
            catch (Exception e)
            {
                App.Log(e, LogLevel.Normal, LogMsgBox.NoShow);
            }

            // Null is returned only after an exception, and that exception has already been
            // logged.
            return null;
        }

        /// <summary>
        /// Writes the given XmlDocument's data out to a .vif file, using 2 space indents to parallel the example documents provided with VIF specification versions.
        /// </summary>
        /// <param name="filePath">Full path to and filename (including .vif) to write VIF to</param>
        /// <param name="doc">XmlDocument containing formatted VIF data to write, null prevents any action</param>
        /// <returns>True if file was written, false on any File failure of XmlDocument itself invalid</returns>
        public static bool Write(String filePath, XmlDocument doc, out string failMsg, out Exception exception)
        {
            // The out parameters are set first so that every return path leaves them defined.
            failMsg = "";
            exception = null;

            // Ensure file name was given by the user, confirm this through the return value before continuing...
            if (String.IsNullOrEmpty(filePath))
            {
                failMsg = "Null file path name, cannot save VIF.";
                App.Log(failMsg, LogLevel.Normal, LogMsgBox.NoShow);
                return false;
            }

            App.Log(string.Format("Saving VIF to {0}", filePath), LogLevel.Verbose, LogMsgBox.NoShow);

            // Ensure the xml object has been made in the first place before continuing...
            if (doc == null)
            {
                failMsg = "Null XmlDocument, cannot save VIF.";
                App.Log(failMsg, LogLevel.Normal, LogMsgBox.NoShow);
                return false;
            }

            try
            {
                // UTF8Encoding(false) suppresses the byte order mark, and the indent is two
                // spaces.
                XmlWriterSettings settings = new XmlWriterSettings
                {
                    Encoding = new UTF8Encoding(false), // No Encoding BOM please.
                    Indent = true,
                    IndentChars = "  ", // 2 spaces to mimic the provided example documents
                };
                // XmlWriter.Create opens the path for writing and replaces any existing file.
                using (XmlWriter xw = XmlWriter.Create(filePath, settings))
                {
                    doc.Save(xw);
                    // Flushing before dispose makes sure all buffered output reaches the file
                    // inside the try, so write errors are caught here.
                    xw.Flush();
                }
                return true;
            }
            catch (Exception e)
            {
                // The exception is handed back to the caller as well as logged, so the caller can
                // report it.
                exception = e;
                App.Log(e, LogLevel.Normal, LogMsgBox.NoShow);
            }

            return false;
        }


        /// <summary>
        /// Reads the specification and application version information from the XML document
        /// and records it in the application and the given VIF.
        /// </summary>
        /// <param name="vif">VIF to write data into when reading an XmlDocument stream of .vif file data</param>
        /// <param name="root">XmlElement representing the root tag in the XML document</param>
        /// <param name="nsmgr">XmlNamespaceManager so that the document can find its appended namespace tags</param>
        static void LoadVersions(VIF vif, XmlElement root, XmlNamespaceManager nsmgr)
        {
            // Check for app version information
            XmlNode specificationNode = root.SelectSingleNode($"{XmlVifEditor.VIFXmlIo.TagPrefix}:VIF_Specification", nsmgr);
            // When VIF_Specification is missing, App.DocSpecificationVersion and vif.SpecVersion
            // keep their earlier values.
            if (specificationNode != null)
            {
                App.DocSpecificationVersion = new VersionNumber(specificationNode.InnerText);
                // The format specifier is set from the file's spec version before any fields are
                // parsed in GenerateVif.
                App.SetSpecFormatSpecifier(App.DocSpecificationVersion);
                vif.SpecVersion = App.DocSpecificationVersion;
            }

            // An XML node with the apps.usb.org/schemas/vif/v1.2 Description may exist, read it first.
            XmlNode descriptionNode = root.SelectSingleNode($"{XmlVifEditor.VIFXmlIo.TagPrefix}:VIF_App/{XmlVifEditor.VIFXmlIo.TagPrefix}:Description", nsmgr);
            // A Description node takes precedence. The Vendor/Name/Version form is used only when
            // it is absent.
            if (descriptionNode != null)
            {
                App.SetDocCreatedVersion(descriptionNode.InnerText);
            } // Otherwise, look for the apps.usb.org/schemas/vif/v1.3 nodes.
            else
            {
                XmlNode vendorNode = root.SelectSingleNode($"{XmlVifEditor.VIFXmlIo.TagPrefix}:VIF_App/{XmlVifEditor.VIFXmlIo.TagPrefix}:Vendor", nsmgr);
                XmlNode nameNode = root.SelectSingleNode($"{XmlVifEditor.VIFXmlIo.TagPrefix}:VIF_App/{XmlVifEditor.VIFXmlIo.TagPrefix}:Name", nsmgr);
                XmlNode versionNode = root.SelectSingleNode($"{XmlVifEditor.VIFXmlIo.TagPrefix}:VIF_App/{XmlVifEditor.VIFXmlIo.TagPrefix}:Version", nsmgr);
                // All three nodes must be present; if any one is missing, the created version is
                // left unchanged.
                if (vendorNode != null && nameNode != null && versionNode != null)
                {
                    App.SetDocCreatedVersion(vendorNode.InnerText, nameNode.InnerText, new VersionNumber(versionNode.InnerText));
                }
            }

            // Update the VIFViewModel AppVersion property so that it can be output to the filewrite method
            // when writing the VIF... nothing is done with this specifically in the view or elsewhere...
            vif.AppVersion = App.DocAppVersion;
        }

        public static string ReadString(XmlElement root, string name, XmlNamespaceManager nsmgr)
        {
            // Only the first matching child is read, and the name is qualified with the vif
            // prefix, so nsmgr must map TagPrefix.
            XmlElement meta = (XmlElement)root.SelectSingleNode($"{XmlVifEditor.VIFXmlIo.TagPrefix}:{name}", nsmgr);
            // Returns null when the element is missing, and an empty string for an empty element.
            return meta?.InnerText;
        }

        /// <summary>
        /// Returns -1 when the element or its value attribute is missing, empty or not a valid
        /// long. For example, "abc" and a real value of -1 both yield -1.
        /// </summary>
        public static long ReadNumber(XmlElement root, string name, XmlNamespaceManager nsmgr)
        {
            XmlElement meta = (XmlElement)root.SelectSingleNode($"{XmlVifEditor.VIFXmlIo.TagPrefix}:{name}", nsmgr);
            XmlAttribute value = (XmlAttribute) meta?.Attributes.GetNamedItem("value");
            if (value == null || String.IsNullOrEmpty(value.InnerText))
            {
                return -1L;
            }

            long result;
            if (long.TryParse(value.InnerText, out result))
            {
                return result;
            }

            return -1L;
        }

        /// <summary>
        /// Logs a load status message and, unless hideFailures is set, shows it in a dialog box. A
        /// status other than Warning or Error gets the Asterisk icon and is logged only at Verbose
        /// level.
        /// </summary>
        private static void DisplayXmlMessageMsgToUser(XmlHandler.LoadStatus status, string xmlErrorMessage, bool hideFailures)
        {
            // Set XmlMsgBoxImage as applicable
            MessageBoxImage XmlMsgBoxImage = MessageBoxImage.Asterisk;
            LogLevel level = LogLevel.Normal;
            switch (status)
            {
                case XmlHandler.LoadStatus.Warning:
                    XmlMsgBoxImage = MessageBoxImage.Exclamation;
                    level = LogLevel.Normal;
                    break;
                case XmlHandler.LoadStatus.Error:
                    XmlMsgBoxImage = MessageBoxImage.Error;
                    level = LogLevel.Normal;
                    break;
                default:
                    level = LogLevel.Verbose; // Don't display anything for this case (success).
                    break;
            }
            string statusMsg = String.Empty;
            // Warning gets a longer explanation; any other status is shown by its enum name, such
            // as "Error".
            if (status == XmlHandler.LoadStatus.Warning)
            {
                statusMsg = "The XML Schema processor generated warnings while reading this Vendor Info File into the VIF Editor.  Please ensure that all fields have been loaded with the correct values.";
            }
            else
            {
                statusMsg = status.ToString();
            }

            // Build XML messageText
            string XmlMsgHeader = $"XML {statusMsg}:{"\n"}";
            string messageText = string.Format("{0}{1}", XmlMsgHeader, xmlErrorMessage);
            App.Log(messageText, level, LogMsgBox.NoShow);

            // Show XML error as dialog message if "hide failures" is not enabled
            if (!hideFailures)
            {
                // The dialog puts a blank line between the header and the message, while the log
                // uses a single newline.
                MessageBox.Show(Application.Current.MainWindow, string.Format("XML {0}:{1}{2}", statusMsg, "\n\n", xmlErrorMessage), "XML Load Error", MessageBoxButton.OK, XmlMsgBoxImage);
            }
        }

        /// <summary>
        /// Parses given XML String of .vif file contents, returns a VIF containing the ViewModel data if valid and successfully parsed/loaded, or null.
        /// </summary>
        /// <param name="filePath">Full path to and name (including .vif) of the file being loaded</param>
        /// <param name="contents">In-memory string representation of the loaded VIF file being edited</param>
        /// <param name="componentOnly">true if only the current port component is to be loaded, false includes product area</param>
        /// <returns></returns>
        public static VIF ReadVif(string filePath, string contents, bool componentOnly, bool hideFailures = false)
        {
            try
            {
                String xmlErrorMessage;
                XmlHandler.LoadStatus status;
                XmlDocument doc = GetXmlDocument(contents, out xmlErrorMessage, out status, filePath);

                // Process and handle error/warning messages...
                if (doc == null || status != XmlHandler.LoadStatus.Success)
                {
                    if (!String.IsNullOrEmpty(xmlErrorMessage))
                    {
                        DisplayXmlMessageMsgToUser(status, xmlErrorMessage, hideFailures);
                    }
                    else
                    {
                        // A generic text is shown when the handler gives no message, so the user
                        // always sees something.
                        DisplayXmlMessageMsgToUser(status, $"Unknown XML Processing {status.ToString()}.", hideFailures);
                    }

                    // return if there was an Error status
                    if (status == XmlHandler.LoadStatus.Error)
                    {
                        return null;
                    }
                }

                // Else, generate the VIF...
                return GenerateVif(filePath, doc, status, componentOnly);
            }
            catch (Exception e)
            {
                // Any exception while loading is logged, and the method returns null just as it
                // does for an invalid file.
                App.Log(e, LogLevel.Normal, LogMsgBox.NoShow);
            }

            return null;
        }

        /// <summary>
        /// Generate the proper product level references for each Product Level validatable and update the bundles (subordinate updates) as applicable.
        /// </summary>
        public static void AttachProductLevelItems(ComponentBundle component)
        {
            foreach (var val in component.Validatables)
            {
                if (!val.Value.ComponentLevel)
                {
                    val.Value.Container = component;
                    var vBundle = val.Value as DataBundleCollection;
                    if (vBundle != null)
                    {
                        foreach(var datBundle in vBundle.Bundles)
                        {
                            datBundle.Value.Parent = vBundle.Container;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Parses the XmlDocument obtained from GetXmlDocument (GetXmlDocument has already validated the data is formatted as .xml with vif namespace).
        /// Generates the VIFViewModel for the application, and loads all of the data contained in the given .vif file in the proper places/fields therein.
        /// </summary>
        /// <param name="filePath">Full path and filename of the vif file reflected by doc</param>
        /// <param name="doc">XmlDocument obtained from a .vif file containing the VIF XML contents, loaded via GetXmlDocument</param>
        /// <param name="status">XmlHandler load status</param>
        /// <param name="componentOnly">Load only current Component/Port fields, instead of also Product level fields</param>
        /// <returns></returns>
        public static VIF GenerateVif(string filePath, XmlDocument doc, XmlHandler.LoadStatus status, bool componentOnly)
        {
            try
            {
                App.StartLogOpenMode();

                // Null is returned for a missing document or an Error status, so GenerateVif can
                // be called directly without ReadVif's checks.
                if (doc == null || status == XmlHandler.LoadStatus.Error)
                {
                    App.Log(string.Format("'{0}' is NOT a valid VIF.", filePath), LogLevel.Normal, LogMsgBox.NoShow);
                    return null;
                }

                // Create a VIF and give it a fairly bare constructor but do not save the changes it makes in the constructor to the FileLock...
                // otherwise anything done to it will flag a "are you sure you want to close with unsaved changes" messagebox
                VIF vif = new VIF(new ObservableCollection<ComponentBundle>(), null)
                {
                    FileName = Path.GetFileNameWithoutExtension(filePath),
                };

                App.Log(string.Format("'{0}' is Conformant.", filePath), LogLevel.Verbose, LogMsgBox.NoShow);
                XmlNamespaceManager nsmgr = new XmlNamespaceManager(doc.NameTable);
                // The prefix must be TagPrefix, because every XPath below is built with it.
                nsmgr.AddNamespace(TagPrefix, VifUri);
                XmlElement root = doc.DocumentElement;

                // Versions are loaded before any field, so the spec format is set when values are
                // parsed.
                LoadVersions(vif, root, nsmgr);

                // View level fields
                vif.Vendor_Name = ReadString(root, "Vendor_Name", nsmgr);
                vif.Model_Part_Number = ReadString(root, "Model_Part_Number", nsmgr);
                vif.Product_Revision = ReadString(root, "Product_Revision", nsmgr);
                vif.TID = ReadString(root, "TID", nsmgr);

                // Form level fields
                vif.SetVifProductType(ReadNumber(root, "VIF_Product_Type", nsmgr));

                // Load metadata.
                XmlNodeList componentPos = root.SelectNodes($"{XmlVifEditor.VIFXmlIo.TagPrefix}:Component", nsmgr);
                List<ComponentBundle> componentsList = new List<ComponentBundle>();
                if (componentPos != null)
                {
                    // Components can potentially overwrite all product level values, parse them first in case Product level values also exist (VID and Binary ... supposedly, normal behaviors are to ignore all but last values loaded into them thereafter if there are attempts to overwrite).

                    // loop over each component name on product level
                    foreach (XmlNode pos in componentPos)
                    {
                        ComponentBundle item = VIFDefs.MakeNewComponent(vif);
                        // Each component drops its product-level fields; only component 0 gets
                        // them back, from the Product section below.
                        item.ClearProductLevelFields();

                        // loop over each item id in each component
                        foreach (ValidatableId componentItem in SchemaOrderComponent)
                        {
                            // Only the first element with each name is parsed, so duplicate
                            // elements in a component are ignored. Absent elements keep the
                            // defaults of the new component.
                            XmlElement elm = (XmlElement)pos.SelectSingleNode($"{XmlVifEditor.VIFXmlIo.TagPrefix}:{componentItem}", nsmgr);
                            if (elm != null)
                            {
                                item.Validatables[componentItem].ParseXml(elm, nsmgr);
                            }
                        }

                        componentsList.Add(item);
                    }
                }


                // Ensure list has at least one item
                if (componentsList.Count == 0)
                {
                    ComponentBundle item = VIFDefs.MakeNewComponent(vif);

                    // Reset the product level fields if necessary... requires a comment about not having a 
                    // component level validatable... if a vif has component data read in after it, 
                    // then it will lose anything product level loaded before it... 
                    item.ClearProductLevelFields();
                    componentsList.Add(item);
                }

                // Certification type may be component or Product level, get it.
                XmlNode certPos = root.SelectSingleNode($"{XmlVifEditor.VIFXmlIo.TagPrefix}:Certification_Type", nsmgr);
                if (certPos != null)
                {
                    ValidatableId id = new ValidatableId(VIFId.Certification_Type);
                    // This runs after the components are parsed, so a root-level
                    // Certification_Type overrides any value read inside component 0.
                    componentsList[0].Validatables[id].ParseXml((XmlElement)certPos, nsmgr);
                }

                // Maybe globals exist, load them if they do.
                XmlNode productPos = root.SelectSingleNode($"{XmlVifEditor.VIFXmlIo.TagPrefix}:Product", nsmgr);
                // Product values are parsed into component 0 last, so they win over anything the
                // component parse set for the same ids. When componentOnly is set, the Product
                // section is ignored.
                if (productPos != null && !componentOnly)
                {
                    foreach (ValidatableId id in SchemaOrderProduct)
                    {
                        // global items
                        XmlElement elm = (XmlElement)productPos.SelectSingleNode($"{XmlVifEditor.VIFXmlIo.TagPrefix}:{id}", nsmgr);
                        if (elm != null)
                        {
                            componentsList[0].Validatables[id].ParseXml(elm, nsmgr);
                        }
                    }
                }
                
                // Only the first component is passed true, which tells the on-load functions it is
                // the product-holding component.
                bool firstFlag = true;
                foreach (ComponentBundle item in componentsList)
                {
                    VIFDefs.CallOnLoadFunctions(item, firstFlag);
                    firstFlag = false;
                }
                // Components are added to the VIF only after every on-load call has finished.
                foreach (ComponentBundle item in componentsList)
                {
                    // Add to component list for the VIF_VUM.
                    vif.Components.Add(item);
                }

                AttachProductLevelItems(vif.Components[0]);
                
                return vif;
            }
            finally
            {
                // This is paired with StartLogOpenMode above, and it also runs on the early null
                // return.
                App.StopLogOpenMode();
            }

        }
    }
}
