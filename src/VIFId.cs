/*
 * Declares two enumerations: one naming every field the editor can hold, and one naming the tab
 * pages. Neither enum gives explicit numbers, so each member's value is its position counted from
 * zero. Inserting, removing or reordering a member therefore shifts the value of every member
 * after it, and any code that stores, casts or compares these IDs as integers would then read them
 * differently. Members appended at the end leave all existing values unchanged.
 */
namespace XmlVifEditor
{
    /// <summary>
    /// Defines the VIF field IDs.
    /// </summary>
    public enum VIFId
    {
        /// <summary>
        /// Unassigned comes first, so its value is 0. It is what default(VIFId), an unset VIFId
        /// field or a cast of 0 yields, which makes it the value an ID holds before anything real
        /// is assigned.
        /// </summary>
        Unassigned,
        /// <summary>
        /// The name VIF_Product_Type also appears in VIFTextOnlyId, but the two members belong to
        /// different enum types with different values: 1 here and 6 there. One cannot stand in for
        /// the other without an explicit conversion.
        /// </summary>
        VIF_Product_Type,
        Certification_Type,
        Product_VID,
        USB4_Dock,
        USB4_Num_Internal_Host_Controllers,
        USB4_Num_PCIe_DN_Bridges,
        USB4_Audio_Supported,
        USB4_HID_Supported,
        USB4_Printer_Supported,
        USB4_Mass_Storage_Supported,
        USB4_Video_Supported,
        USB4_Comms_Networking_Supported,
        USB4_Media_Transfer_Protocol_Supported,
        USB4_Smart_Card_Supported,
        USB4_Still_Image_Capture_Supported,
        USB4_Monitor_Device_Supported,

        /// <summary>
        /// The blank line above only groups the source, and numbering continues without a gap.
        /// USB4_Monitor_Device_Supported is 16, so Port_Label is 17, and every member from here on
        /// has a value ten less than its position in this listing would suggest if counted from the
        /// blank line's neighbours.
        /// </summary>
        Port_Label,
        Connector_Type,
        USB4_Supported,
        USB4_Router_Index,
        USB_PD_Support,
        PD_Port_Type,
        Type_C_State_Machine,
        Port_Battery_Powered,
        BC_1_2_Support,
        PD_Specification_Revision,
        SOP_Capable,
        SOP_P_Capable,
        SOP_PP_Capable,
        SOP_P_Debug_Capable,
        SOP_PP_Debug_Capable,
        Manufacturer_Info_Supported_Port,
        Manufacturer_Info_VID_Port,
        Manufacturer_Info_PID_Port,
        USB_Comms_Capable,
        DR_Swap_To_DFP_Supported,
        DR_Swap_To_UFP_Supported,
        Unconstrained_Power,
        VCONN_Swap_To_On_Supported,
        VCONN_Swap_To_Off_Supported,
        Responds_To_Discov_SOP_UFP,
        Responds_To_Discov_SOP_DFP,
        Attempts_Discov_SOP,
        Chunking_Implemented_SOP,
        Unchunked_Extended_Messages_Supported,
        Security_Msgs_Supported_SOP,
        /// <summary>
        /// Counts such as Num_Fixed_Batteries sit in the same enum as yes/no flags. The enum only
        /// names the field; nothing here says what kind of value belongs to it.
        /// </summary>
        Num_Fixed_Batteries,
        Num_Swappable_Battery_Slots,
        Type_C_Can_Act_As_Host,
        Type_C_Can_Act_As_Device,
        Type_C_Implements_Try_SRC,
        Type_C_Implements_Try_SNK,
        Type_C_Supports_Audio_Accessory,
        Type_C_Supports_VCONN_Powered_Accessory,
        Type_C_Is_VCONN_Powered_Accessory,
        Type_C_Is_Debug_Target_SRC,
        Type_C_Is_Debug_Target_SNK,
        Captive_Cable,
        RP_Value,
        Type_C_Port_On_Hub,
        Type_C_Power_Source,
        Type_C_Sources_VCONN,
        Type_C_Is_Alt_Mode_Controller,
        Type_C_Is_Alt_Mode_Adapter,
        USB4_Lane_0_Adapter,
        USB4_Max_Speed,
        USB4_DFP_Supported,
        USB4_UFP_Supported,
        USB4_USB3_Tunneling_Supported,
        USB4_DP_Tunneling_Supported,
        USB4_PCIe_Tunneling_Supported,
        USB4_TBT3_Compatibility_Supported,
        USB4_CL1_State_Supported,
        USB4_CL2_State_Supported,
        USB4_Num_Retimers,
        USB4_DP_Bit_Rate,
        USB4_Num_DP_Lanes,
        Product_Total_Source_Power_mW,
        Port_Source_Power_Type,
        Port_Source_Power_Gang,
        Port_Source_Power_Gang_Max_Power,
        Host_Supports_USB_Data,
        Host_Speed,
        Host_Contains_Captive_Retimer,
        Host_Truncates_DP_For_tDHPResponse,
        Host_Gen1x1_tLinkTurnaround,
        Host_Gen2x1_tLinkTurnaround,
        Host_Is_Embedded,
        Host_Suspend_Supported,
        Is_DFP_On_Hub,
        Hub_Port_Number,
        Device_Supports_USB_Data,
        Device_Speed,
        Device_Contains_Captive_Retimer,
        Device_Truncates_DP_For_tDHPResponse,
        Device_Gen1x1_tLinkTurnaround,
        Device_Gen2x1_tLinkTurnaround,
        BC_1_2_Charging_Port_Type,
        PD_Power_As_Source,
        USB_Suspend_May_Be_Cleared,
        Sends_Pings,
        FR_Swap_Type_C_Current_Capability_As_Initial_Sink,
        Master_Port,
        Num_Src_PDOs,
        PD_OC_Protection,
        PD_OCP_Method,
        PD_Power_As_Sink,
        No_USB_Suspend_May_Be_Set,
        GiveBack_May_Be_Set,
        Higher_Capability_Set,
        FR_Swap_Reqd_Type_C_Current_As_Initial_Source,
        Num_Snk_PDOs,
        Accepts_PR_Swap_As_Src,
        Accepts_PR_Swap_As_Snk,
        Requests_PR_Swap_As_Src,
        Requests_PR_Swap_As_Snk,
        FR_Swap_Supported_As_Initial_Sink,
        /// <summary>
        /// XID_SOP (118) and XID (137) are separate members. Many fields appear in both a
        /// _SOP-suffixed and an unsuffixed form, such as PID_SOP and PID or SVID_SOP and SVID, so a
        /// lookup keyed by one form never matches the other.
        /// </summary>
        XID_SOP,
        Data_Capable_As_USB_Host_SOP,
        Data_Capable_As_USB_Device_SOP,
        Product_Type_UFP_SOP,
        Product_Type_DFP_SOP,
        DFP_VDO_Port_Number,
        Modal_Operation_Supported_SOP,
        USB_VID_SOP,
        PID_SOP,
        bcdDevice_SOP,
        SVID_Fixed_SOP,
        Num_SVIDs_Min_SOP,
        Num_SVIDs_Max_SOP,
        AMA_HW_Vers,
        AMA_FW_Vers,
        AMA_VCONN_Reqd,
        AMA_VCONN_Power,
        AMA_VBUS_Reqd,
        AMA_Superspeed_Support,
        XID,
        Data_Capable_As_USB_Host,
        Data_Capable_As_USB_Device,
        Product_Type,
        Modal_Operation_Supported,
        USB_VID,
        PID,
        bcdDevice,
        Cable_HW_Vers,
        Cable_FW_Vers,
        Type_C_To_Type_A_B_C,
        Type_C_To_Type_C_Capt_Vdm_V2,
        Type_C_To_Plug_Receptacle,
        Cable_Latency,
        Cable_Termination_Type,
        VBUS_Through_Cable,
        Cable_VBUS_Current,
        Cable_SOP_PP_Controller,
        Cable_Superspeed_Support,
        Max_VBUS_Voltage_Vdm_V2,
        Manufacturer_Info_Supported,
        Manufacturer_Info_VID,
        Manufacturer_Info_PID,
        Chunking_Implemented,
        Security_Msgs_Supported,
        SVID_Fixed,
        Cable_Num_SVIDs_Min,
        Cable_Num_SVIDs_Max,
        Retimer_Type,
        Repeater_Two_Type,
        USB4_Router_ID,
        USB4_Silicon_VID,
        USB4_Num_Lane_Adapters,
        USB4_Num_USB3_DN_Adapters,
        USB4_Num_DP_IN_Adapters,
        USB4_Num_DP_OUT_Adapters,
        USB4_Num_PCIe_DN_Adapters,
        USB4_TBT3_Not_Supported,
        USB4_PCIe_Wake_Supported,
        USB4_USB3_Wake_Supported,
        USB4_Num_Unused_Adapters,
        USB4_TBT3_VID,
        USB4_PCIe_Switch_Vendor_ID,
        USB4_PCIe_Switch_Device_ID,
        USB4_Num_PCIe_Endpoints,
        USB4_PCIe_Endpoint_Vendor_ID,
        USB4_PCIe_Endpoint_Device_ID,
        USB4_PCIe_Endpoint_Class_Code,
        Src_PDO_Supply_Type,
        Src_PDO_Peak_Current,
        /// <summary>
        /// Source and sink fields share stems but not values. Src_PDO_Voltage is 187 and
        /// Snk_PDO_Voltage is 198, so code handling both must switch on each one separately.
        /// </summary>
        Src_PDO_Voltage,
        Src_PDO_Max_Current,
        Src_PDO_Min_Voltage,
        Src_PDO_Max_Voltage,
        Src_PDO_Max_Power,
        Src_PD_OCP_OC_Debounce,
        Src_PD_OCP_OC_Threshold,
        Src_PD_OCP_UV_Debounce,
        Src_PD_OCP_UV_Threshold_Type,
        Src_PD_OCP_UV_Threshold,
        Snk_PDO_Supply_Type,
        Snk_PDO_Voltage,
        Snk_PDO_Op_Power,
        Snk_PDO_Min_Voltage,
        Snk_PDO_Max_Voltage,
        Snk_PDO_Op_Current,
        SVID_SOP,
        SVID_Modes_Fixed_SOP,
        SVID_Num_Modes_Min_SOP,
        SVID_Num_Modes_Max_SOP,
        SVID_Mode_Enter_SOP,
        SVID_Mode_Recog_Mask_SOP,
        SVID_Mode_Recog_Value_SOP,
        SVID,
        SVID_Modes_Fixed,
        SVID_Num_Modes_Min,
        SVID_Num_Modes_Max,
        SVID_Mode_Enter,
        SVID_Mode_Recog_Mask,
        /// <summary>
        /// SVID_Mode_Recog_Value is the last member, with value 216, so VIFId has 217 members
        /// including Unassigned. An array indexed by (int)VIFId needs 217 slots.
        /// </summary>
        SVID_Mode_Recog_Value
    }

    /// <summary>
    /// IDs for tab pages.
    /// </summary>
    public enum VIFTabItemId
    {
        /// <summary>
        /// SelectProductType is first, so it is 0 and the default of VIFTabItemId. The tab IDs run
        /// from 0 to 19 in the order declared.
        /// </summary>
        SelectProductType,
        VIFProduct,
        VIFComponent,
        GeneralPD,
        USBTypeC,
        USB4,
        VIFUsb4Product,
        ProductPower,
        UsbHost,
        UsbDevice,
        BatteryCharging12,
        PdSource,
        PdSink,
        DualRole,
        SopDiscoverId,
        SopModes,
        Ama,
        CableEMarker,
        CableModes,
        /// <summary>
        /// Retimer is 19. The trailing comma after it is allowed by C# and adds no member, and a
        /// tab appended below it would get 20.
        /// </summary>
        Retimer,
    }
}
