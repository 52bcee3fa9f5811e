/*
 * Reads and writes the plain-text form of a VIF, where each line is a name, a colon, a value and
 * an optional ';' comment. Each line is split from its comment and matched either as a quoted
 * string field (names starting with '$') or as an unquoted number, hex or YES/NO field. Its
 * lowercased name is then looked up in turn among document-level fields, single-instance fields,
 * indexed multi-instance patterns whose numbers pick a data bundle, and obsolete fields. Static
 * tables map names to ids, and the static constructor derives the reverse names and compiles the
 * patterns. ReadVif builds one component, routes recognised fields into containers, then runs load
 * fixups, and its finally block clears the obsolete values and ends log open mode. Write saves
 * text under a file name not yet taken, adding a numeric suffix when needed.
 */
using System.Linq;

namespace XmlVifEditor
{
	public class VIFTextIo
	{
		/// <summary>
		/// Matches a string field: a '$' name of letters, digits, underscores or apostrophes, a
		/// colon, and a quoted value. The greedy .* with the closing quote anchored at the end
		/// takes everything between the first and last quote, so a body of $x: "a"b" yields the
		/// value a"b.
		/// </summary>
		private const string m_StringFieldRegexString = @"^(?<name>\$[0-9A-Za-z_']+)\s*:\s*""(?<value>.*)""$";
		private static readonly System.Text.RegularExpressions.Regex m_StringFieldRegex = new System.Text.RegularExpressions.Regex(m_StringFieldRegexString);
		/// <summary>
		/// Matches an unquoted field whose value is a 0x-prefixed hex number, a run of decimal
		/// digits, or YES/NO. IgnoreCase also lets 0X1F or yes through, while a sign, decimal point
		/// or trailing text makes the whole match fail.
		/// </summary>
		private const string m_NumericFieldRegexString = @"^(?<name>[0-9A-Za-z_']+)\s*:\s*(?<value>0[xX][0-9A-Fa-f]+|[0-9]+|YES|NO)$";
		private static readonly System.Text.RegularExpressions.Regex m_NumericFieldRegex =
			new System.Text.RegularExpressions.Regex(m_NumericFieldRegexString, System.Text.RegularExpressions.RegexOptions.IgnoreCase);

		/// <summary>
		/// Filled by the static constructor from VIFTextOnlyFieldsToId, giving each document-level
		/// id the name it carries in a text file.
		/// </summary>
		public static readonly System.Collections.Generic.Dictionary<VIFTextOnlyId, string> VIFTextOnlyIdsToNames =
			new System.Collections.Generic.Dictionary<VIFTextOnlyId, string>();

		/// <summary>
		/// Document-level fields that are set on the VIF itself rather than on a component. Keys
		/// must stay lowercase because ReadVif looks them up with the lowercased field name, and a
		/// '$' prefix means the field is parsed with the quoted-string pattern.
		/// </summary>
		public static readonly System.Collections.Generic.Dictionary<string, VIFTextOnlyId> VIFTextOnlyFieldsToId =
			new System.Collections.Generic.Dictionary<string, VIFTextOnlyId>
		{
			{"$vif_specification", VIFTextOnlyId.VIF_Specification},
			{"$vif_producer", VIFTextOnlyId.VIF_Producer},
			{"$vendor_name", VIFTextOnlyId.Vendor_Name},
			{"$model_part_number", VIFTextOnlyId.Model_Part_Number},
			{"$product_revision", VIFTextOnlyId.Product_Revision},
			{"$tid", VIFTextOnlyId.TID},
			{"vif_product_type", VIFTextOnlyId.VIF_Product_Type},
		};

		/// <summary>
		/// Filled by the static constructor. Single-instance fields get their enum member name, and
		/// multi-instance fields get the pattern name with each number position shown as '@'.
		/// </summary>
		public static readonly System.Collections.Generic.Dictionary<VIFId, string> TextFieldIdsToNames = new System.Collections.Generic.Dictionary<VIFId, string>();
		/// <summary>
		/// Single-instance fields keyed by lowercase name, looked up the same way as
		/// VIFTextOnlyFieldsToId. Entries starting with '$' hold quoted strings; the rest need a
		/// number, hex value or YES/NO to get past ParseParameter.
		/// </summary>
		public static readonly System.Collections.Generic.Dictionary<string, VIFId> TextFieldNamesToIds =
			new System.Collections.Generic.Dictionary<string, VIFId>
		{
			{"certification_type", VIFId.Certification_Type},
			{"product_vid", VIFId.Product_VID},
			{"usb4_num_internal_host_controllers", VIFId.USB4_Num_Internal_Host_Controllers},
			{"usb4_audio_supported", VIFId.USB4_Audio_Supported},
			{"usb4_hid_supported", VIFId.USB4_HID_Supported},
			{"usb4_printer_supported", VIFId.USB4_Printer_Supported},
			{"usb4_mass_storage_supported", VIFId.USB4_Mass_Storage_Supported},
			{"usb4_video_supported", VIFId.USB4_Video_Supported},
			{"usb4_comms_networking_supported", VIFId.USB4_Comms_Networking_Supported},
			{"usb4_media_transfer_protocol_supported", VIFId.USB4_Media_Transfer_Protocol_Supported},
			{"usb4_smart_card_supported", VIFId.USB4_Smart_Card_Supported},
			{"usb4_still_image_capture_supported", VIFId.USB4_Still_Image_Capture_Supported},
			{"usb4_monitor_device_supported", VIFId.USB4_Monitor_Device_Supported},
			{"usb4_num_pcie_dn_bridges", VIFId.USB4_Num_PCIe_DN_Bridges},
			{"$port_label", VIFId.Port_Label},
			{"connector_type", VIFId.Connector_Type},
			{"usb4_supported", VIFId.USB4_Supported},
			{"usb_pd_support", VIFId.USB_PD_Support},
			{"pd_port_type", VIFId.PD_Port_Type},
			{"type_c_state_machine", VIFId.Type_C_State_Machine},
			{"port_battery_powered", VIFId.Port_Battery_Powered},
			{"bc_1_2_support", VIFId.BC_1_2_Support},
			{"pd_specification_revision", VIFId.PD_Specification_Revision},
			{"sop_capable", VIFId.SOP_Capable},
			{"sop_p_capable", VIFId.SOP_P_Capable},
			{"sop_pp_capable", VIFId.SOP_PP_Capable},
			{"sop_p_debug_capable", VIFId.SOP_P_Debug_Capable},
			{"sop_pp_debug_capable", VIFId.SOP_PP_Debug_Capable},
			{"manufacturer_info_supported_port", VIFId.Manufacturer_Info_Supported_Port},
			{"manufacturer_info_vid_port", VIFId.Manufacturer_Info_VID_Port},
			{"manufacturer_info_pid_port", VIFId.Manufacturer_Info_PID_Port},
			{"usb_comms_capable", VIFId.USB_Comms_Capable},
			{"dr_swap_to_dfp_supported", VIFId.DR_Swap_To_DFP_Supported},
			{"dr_swap_to_ufp_supported", VIFId.DR_Swap_To_UFP_Supported},
			{"unconstrained_power", VIFId.Unconstrained_Power},
			{"vconn_swap_to_on_supported", VIFId.VCONN_Swap_To_On_Supported},
			{"vconn_swap_to_off_supported", VIFId.VCONN_Swap_To_Off_Supported},
			{"responds_to_discov_sop_ufp", VIFId.Responds_To_Discov_SOP_UFP},
			{"responds_to_discov_sop_dfp", VIFId.Responds_To_Discov_SOP_DFP},
			{"attempts_discov_sop", VIFId.Attempts_Discov_SOP},
			{"chunking_implemented_sop", VIFId.Chunking_Implemented_SOP},
			{"unchunked_extended_messages_supported", VIFId.Unchunked_Extended_Messages_Supported},
			{"security_msgs_supported_sop", VIFId.Security_Msgs_Supported_SOP},
			{"num_fixed_batteries", VIFId.Num_Fixed_Batteries},
			{"num_swappable_battery_slots", VIFId.Num_Swappable_Battery_Slots},
			{"type_c_can_act_as_host", VIFId.Type_C_Can_Act_As_Host},
			{"type_c_can_act_as_device", VIFId.Type_C_Can_Act_As_Device},
			{"type_c_implements_try_src", VIFId.Type_C_Implements_Try_SRC},
			{"type_c_implements_try_snk", VIFId.Type_C_Implements_Try_SNK},
			{"type_c_supports_audio_accessory", VIFId.Type_C_Supports_Audio_Accessory},
			{"type_c_supports_vconn_powered_accessory", VIFId.Type_C_Supports_VCONN_Powered_Accessory},
			{"type_c_is_vconn_powered_accessory", VIFId.Type_C_Is_VCONN_Powered_Accessory},
			{"type_c_is_debug_target_src", VIFId.Type_C_Is_Debug_Target_SRC},
			{"type_c_is_debug_target_snk", VIFId.Type_C_Is_Debug_Target_SNK},
			{"captive_cable", VIFId.Captive_Cable},
			{"rp_value", VIFId.RP_Value},
			{"type_c_port_on_hub", VIFId.Type_C_Port_On_Hub},
			{"type_c_power_source", VIFId.Type_C_Power_Source},
			{"type_c_sources_vconn", VIFId.Type_C_Sources_VCONN},
			{"type_c_is_alt_mode_controller", VIFId.Type_C_Is_Alt_Mode_Controller},
			{"type_c_is_alt_mode_adapter", VIFId.Type_C_Is_Alt_Mode_Adapter},
			{"usb4_max_speed", VIFId.USB4_Max_Speed},
			{"usb4_router_index", VIFId.USB4_Router_Index},
			{"usb4_dock", VIFId.USB4_Dock},
			{"usb4_dfp_supported", VIFId.USB4_DFP_Supported},
			{"usb4_ufp_supported", VIFId.USB4_UFP_Supported},
			{"usb4_usb3_tunneling_supported", VIFId.USB4_USB3_Tunneling_Supported},
			{"usb4_dp_tunneling_supported", VIFId.USB4_DP_Tunneling_Supported},
			{"usb4_pcie_tunneling_supported", VIFId.USB4_PCIe_Tunneling_Supported},
			{"usb4_tbt3_compatibility_supported", VIFId.USB4_TBT3_Compatibility_Supported},
			{"usb4_cl1_state_supported", VIFId.USB4_CL1_State_Supported},
			{"usb4_cl2_state_supported", VIFId.USB4_CL2_State_Supported},
			{"usb4_num_retimers", VIFId.USB4_Num_Retimers},
			{"usb4_dp_bit_rate", VIFId.USB4_DP_Bit_Rate},
			{"usb4_num_dp_lanes", VIFId.USB4_Num_DP_Lanes},
			{"usb4_lane_0_adapter", VIFId.USB4_Lane_0_Adapter},
			{"product_total_source_power_mw", VIFId.Product_Total_Source_Power_mW},
			{"port_source_power_type", VIFId.Port_Source_Power_Type},
			{"$port_source_power_gang", VIFId.Port_Source_Power_Gang},
			{"port_source_power_gang_max_power", VIFId.Port_Source_Power_Gang_Max_Power},
			{"host_supports_usb_data", VIFId.Host_Supports_USB_Data},
			{"host_speed", VIFId.Host_Speed},
			{"host_contains_captive_retimer", VIFId.Host_Contains_Captive_Retimer},
			{"host_truncates_dp_for_tdhpresponse", VIFId.Host_Truncates_DP_For_tDHPResponse},
			{"host_gen1x1_tlinkturnaround", VIFId.Host_Gen1x1_tLinkTurnaround},
			{"host_gen2x1_tlinkturnaround", VIFId.Host_Gen2x1_tLinkTurnaround},
			{"host_is_embedded", VIFId.Host_Is_Embedded},
			{"host_suspend_supported", VIFId.Host_Suspend_Supported},
			{"is_dfp_on_hub", VIFId.Is_DFP_On_Hub},
			{"hub_port_number", VIFId.Hub_Port_Number},
			{"device_supports_usb_data", VIFId.Device_Supports_USB_Data},
			{"device_speed", VIFId.Device_Speed},
			{"device_contains_captive_retimer", VIFId.Device_Contains_Captive_Retimer},
			{"device_truncates_dp_for_tdhpresponse", VIFId.Device_Truncates_DP_For_tDHPResponse},
			{"device_gen1x1_tlinkturnaround", VIFId.Device_Gen1x1_tLinkTurnaround},
			{"device_gen2x1_tlinkturnaround", VIFId.Device_Gen2x1_tLinkTurnaround},
			{"bc_1_2_charging_port_type", VIFId.BC_1_2_Charging_Port_Type},
			{"pd_power_as_source", VIFId.PD_Power_As_Source},
			{"usb_suspend_may_be_cleared", VIFId.USB_Suspend_May_Be_Cleared},
			{"sends_pings", VIFId.Sends_Pings},
			{"fr_swap_type_c_current_capability_as_initial_sink", VIFId.FR_Swap_Type_C_Current_Capability_As_Initial_Sink},
			{"master_port", VIFId.Master_Port},
			{"num_src_pdos", VIFId.Num_Src_PDOs},
			{"pd_oc_protection", VIFId.PD_OC_Protection},
			{"pd_ocp_method", VIFId.PD_OCP_Method},
			{"pd_power_as_sink", VIFId.PD_Power_As_Sink},
			{"no_usb_suspend_may_be_set", VIFId.No_USB_Suspend_May_Be_Set},
			{"giveback_may_be_set", VIFId.GiveBack_May_Be_Set},
			{"higher_capability_set", VIFId.Higher_Capability_Set},
			{"fr_swap_reqd_type_c_current_as_initial_source", VIFId.FR_Swap_Reqd_Type_C_Current_As_Initial_Source},
			{"num_snk_pdos", VIFId.Num_Snk_PDOs},
			{"accepts_pr_swap_as_src", VIFId.Accepts_PR_Swap_As_Src},
			{"accepts_pr_swap_as_snk", VIFId.Accepts_PR_Swap_As_Snk},
			{"requests_pr_swap_as_src", VIFId.Requests_PR_Swap_As_Src},
			{"requests_pr_swap_as_snk", VIFId.Requests_PR_Swap_As_Snk},
			{"fr_swap_supported_as_initial_sink", VIFId.FR_Swap_Supported_As_Initial_Sink},
			{"xid_sop", VIFId.XID_SOP},
			{"data_capable_as_usb_host_sop", VIFId.Data_Capable_As_USB_Host_SOP},
			{"data_capable_as_usb_device_sop", VIFId.Data_Capable_As_USB_Device_SOP},
			{"product_type_ufp_sop", VIFId.Product_Type_UFP_SOP},
			{"product_type_dfp_sop", VIFId.Product_Type_DFP_SOP},
			{"dfp_vdo_port_number", VIFId.DFP_VDO_Port_Number},
			{"modal_operation_supported_sop", VIFId.Modal_Operation_Supported_SOP},
			{"usb_vid_sop", VIFId.USB_VID_SOP},
			{"pid_sop", VIFId.PID_SOP},
			{"bcddevice_sop", VIFId.bcdDevice_SOP},
			{"svid_fixed_sop", VIFId.SVID_Fixed_SOP},
			{"num_svids_min_sop", VIFId.Num_SVIDs_Min_SOP},
			{"num_svids_max_sop", VIFId.Num_SVIDs_Max_SOP},
			{"ama_hw_vers", VIFId.AMA_HW_Vers},
			{"ama_fw_vers", VIFId.AMA_FW_Vers},
			{"ama_vconn_reqd", VIFId.AMA_VCONN_Reqd},
			{"ama_vconn_power", VIFId.AMA_VCONN_Power},
			{"ama_vbus_reqd", VIFId.AMA_VBUS_Reqd},
			{"ama_superspeed_support", VIFId.AMA_Superspeed_Support},
			{"xid", VIFId.XID},
			{"data_capable_as_usb_host", VIFId.Data_Capable_As_USB_Host},
			{"data_capable_as_usb_device", VIFId.Data_Capable_As_USB_Device},
			{"product_type", VIFId.Product_Type},
			{"modal_operation_supported", VIFId.Modal_Operation_Supported},
			{"usb_vid", VIFId.USB_VID},
			{"pid", VIFId.PID},
			{"bcddevice", VIFId.bcdDevice},
			{"cable_hw_vers", VIFId.Cable_HW_Vers},
			{"cable_fw_vers", VIFId.Cable_FW_Vers},
			{"type_c_to_type_a_b_c", VIFId.Type_C_To_Type_A_B_C},
			{"type_c_to_type_c_capt_vdm_v2", VIFId.Type_C_To_Type_C_Capt_Vdm_V2},
			{"type_c_to_plug_receptacle", VIFId.Type_C_To_Plug_Receptacle},
			{"cable_latency", VIFId.Cable_Latency},
			{"cable_termination_type", VIFId.Cable_Termination_Type},
			{"vbus_through_cable", VIFId.VBUS_Through_Cable},
			{"cable_vbus_current", VIFId.Cable_VBUS_Current},
			{"cable_sop_pp_controller", VIFId.Cable_SOP_PP_Controller},
			{"cable_superspeed_support", VIFId.Cable_Superspeed_Support},
			{"max_vbus_voltage_vdm_v2", VIFId.Max_VBUS_Voltage_Vdm_V2},
			{"manufacturer_info_supported", VIFId.Manufacturer_Info_Supported},
			{"manufacturer_info_vid", VIFId.Manufacturer_Info_VID},
			{"manufacturer_info_pid", VIFId.Manufacturer_Info_PID},
			{"chunking_implemented", VIFId.Chunking_Implemented},
			{"security_msgs_supported", VIFId.Security_Msgs_Supported},
			{"cable_num_svids_min", VIFId.Cable_Num_SVIDs_Min},
			{"cable_num_svids_max", VIFId.Cable_Num_SVIDs_Max},
			{"svid_fixed", VIFId.SVID_Fixed},
			{"retimer_type", VIFId.Retimer_Type},
			{"repeater_two_type", VIFId.Repeater_Two_Type},
		};

		/// <summary>
		/// Compiled, case-insensitive forms of TextFieldRegexStrings, built in the static
		/// constructor and scanned in turn by TryParseRegex.
		/// </summary>
		private static readonly System.Collections.Generic.Dictionary<System.Text.RegularExpressions.Regex, VIFId> TextFieldRegexes;

		/// <summary>
		/// Patterns for fields that repeat per data bundle. The 'first' group, and 'second' where
		/// present, capture the indices embedded in the name, so SVID2_mode3_enter yields 2 and 3.
		/// Each pattern is anchored at both ends, so SVID(n) does not match a name that merely
		/// starts with it, such as SVID1_SOP.
		/// </summary>
		private static readonly System.Collections.Generic.Dictionary<string, VIFId> TextFieldRegexStrings =
			new System.Collections.Generic.Dictionary<string, VIFId>
		{
			{@"^USB4_Router_ID(?<first>[0-9]+)$", VIFId.USB4_Router_ID},
			{@"^USB4_Silicon_VID(?<first>[0-9]+)$", VIFId.USB4_Silicon_VID},
			{@"^USB4_Num_Lane_Adapters(?<first>[0-9]+)$", VIFId.USB4_Num_Lane_Adapters},
			{@"^USB4_Num_USB3_DN_Adapters(?<first>[0-9]+)$", VIFId.USB4_Num_USB3_DN_Adapters},
			{@"^USB4_Num_DP_IN_Adapters(?<first>[0-9]+)$", VIFId.USB4_Num_DP_IN_Adapters},
			{@"^USB4_Num_DP_OUT_Adapters(?<first>[0-9]+)$", VIFId.USB4_Num_DP_OUT_Adapters},
			{@"^USB4_Num_PCIe_DN_Adapters(?<first>[0-9]+)$", VIFId.USB4_Num_PCIe_DN_Adapters},
			{@"^USB4_TBT3_Not_Supported(?<first>[0-9]+)$", VIFId.USB4_TBT3_Not_Supported},
			{@"^USB4_PCIe_Wake_Supported(?<first>[0-9]+)$", VIFId.USB4_PCIe_Wake_Supported},
			{@"^USB4_USB3_Wake_Supported(?<first>[0-9]+)$", VIFId.USB4_USB3_Wake_Supported},
			{@"^USB4_Num_Unused_Adapters(?<first>[0-9]+)$", VIFId.USB4_Num_Unused_Adapters},
			{@"^USB4_TBT3_VID(?<first>[0-9]+)$", VIFId.USB4_TBT3_VID},
			{@"^USB4_PCIe_Switch_Device_ID(?<first>[0-9]+)$", VIFId.USB4_PCIe_Switch_Device_ID},
			{@"^USB4_PCIe_Switch_Vendor_ID(?<first>[0-9]+)$", VIFId.USB4_PCIe_Switch_Vendor_ID},
			{@"^USB4_Num_PCIe_Endpoints(?<first>[0-9]+)$", VIFId.USB4_Num_PCIe_Endpoints},
			{@"^USB4_PCIe_Endpoint(?<first>[0-9]+)_Device_ID(?<second>[0-9]+)$", VIFId.USB4_PCIe_Endpoint_Device_ID},
			{@"^USB4_PCIe_Endpoint(?<first>[0-9]+)_Vendor_ID(?<second>[0-9]+)$", VIFId.USB4_PCIe_Endpoint_Vendor_ID},
			{@"^USB4_PCIe_Endpoint(?<first>[0-9]+)_Class_Code(?<second>[0-9]+)$", VIFId.USB4_PCIe_Endpoint_Class_Code},
			{@"^Src_PDO_Supply_Type(?<first>[0-9]+)$", VIFId.Src_PDO_Supply_Type},
			{@"^Src_PDO_Peak_Current(?<first>[0-9]+)$", VIFId.Src_PDO_Peak_Current},
			{@"^Src_PDO_Voltage(?<first>[0-9]+)$", VIFId.Src_PDO_Voltage},
			{@"^Src_PDO_Max_Current(?<first>[0-9]+)$", VIFId.Src_PDO_Max_Current},
			{@"^Src_PDO_Min_Voltage(?<first>[0-9]+)$", VIFId.Src_PDO_Min_Voltage},
			{@"^Src_PDO_Max_Voltage(?<first>[0-9]+)$", VIFId.Src_PDO_Max_Voltage},
			{@"^Src_PDO_Max_Power(?<first>[0-9]+)$", VIFId.Src_PDO_Max_Power},
			{@"^Src_PD_OCP_OC_Debounce(?<first>[0-9]+)$", VIFId.Src_PD_OCP_OC_Debounce},
			{@"^Src_PD_OCP_OC_Threshold(?<first>[0-9]+)$", VIFId.Src_PD_OCP_OC_Threshold},
			{@"^Src_PD_OCP_UV_Debounce(?<first>[0-9]+)$", VIFId.Src_PD_OCP_UV_Debounce},
			{@"^Src_PD_OCP_UV_Threshold_Type(?<first>[0-9]+)$", VIFId.Src_PD_OCP_UV_Threshold_Type},
			{@"^Src_PD_OCP_UV_Threshold(?<first>[0-9]+)$", VIFId.Src_PD_OCP_UV_Threshold},
			{@"^Snk_PDO_Supply_Type(?<first>[0-9]+)$", VIFId.Snk_PDO_Supply_Type},
			{@"^Snk_PDO_Voltage(?<first>[0-9]+)$", VIFId.Snk_PDO_Voltage},
			{@"^Snk_PDO_Op_Power(?<first>[0-9]+)$", VIFId.Snk_PDO_Op_Power},
			{@"^Snk_PDO_Min_Voltage(?<first>[0-9]+)$", VIFId.Snk_PDO_Min_Voltage},
			{@"^Snk_PDO_Max_Voltage(?<first>[0-9]+)$", VIFId.Snk_PDO_Max_Voltage},
			{@"^Snk_PDO_Op_Current(?<first>[0-9]+)$", VIFId.Snk_PDO_Op_Current},
			{@"^SVID(?<first>[0-9]+)_SOP$", VIFId.SVID_SOP},
			{@"^SVID(?<first>[0-9]+)_num_modes_min_SOP$", VIFId.SVID_Num_Modes_Min_SOP},
			{@"^SVID(?<first>[0-9]+)_num_modes_max_SOP$", VIFId.SVID_Num_Modes_Max_SOP},
			{@"^SVID(?<first>[0-9]+)_modes_fixed_SOP$", VIFId.SVID_Modes_Fixed_SOP},
			{@"^SVID(?<first>[0-9]+)_mode(?<second>[0-9]+)_enter_SOP$", VIFId.SVID_Mode_Enter_SOP},
			{@"^SVID(?<first>[0-9]+)_mode(?<second>[0-9]+)_recog_mask_SOP$", VIFId.SVID_Mode_Recog_Mask_SOP},
			{@"^SVID(?<first>[0-9]+)_mode(?<second>[0-9]+)_recog_value_SOP$", VIFId.SVID_Mode_Recog_Value_SOP},
			{@"^SVID(?<first>[0-9]+)$", VIFId.SVID},
			{@"^SVID(?<first>[0-9]+)_modes_fixed$", VIFId.SVID_Modes_Fixed},
			{@"^SVID(?<first>[0-9]+)_num_modes_min$", VIFId.SVID_Num_Modes_Min},
			{@"^SVID(?<first>[0-9]+)_num_modes_max$", VIFId.SVID_Num_Modes_Max},
			{@"^SVID(?<first>[0-9]+)_mode(?<second>[0-9]+)_enter$", VIFId.SVID_Mode_Enter},
			{@"^SVID(?<first>[0-9]+)_mode(?<second>[0-9]+)_recog_mask$", VIFId.SVID_Mode_Recog_Mask},
			{@"^SVID(?<first>[0-9]+)_mode(?<second>[0-9]+)_recog_value$", VIFId.SVID_Mode_Recog_Value},
		};

		/// <summary>
		/// VIF_Specification values are tried as 'Revision &lt;number&gt;' and then as 'Version
		/// &lt;number&gt;'. Both are case-insensitive and unanchored, so text around the phrase is
		/// allowed.
		/// </summary>
		private static readonly string OldSpecVersionRegexString = string.Format("Revision\\s+{0}", VersionNumber.Regex);
		private static readonly string NewSpecVersionRegexString = string.Format("Version\\s+{0}", VersionNumber.Regex);
		private static readonly System.Text.RegularExpressions.Regex OldSpecVersionRegex =
			new System.Text.RegularExpressions.Regex(OldSpecVersionRegexString, System.Text.RegularExpressions.RegexOptions.IgnoreCase);
		private static readonly System.Text.RegularExpressions.Regex NewSpecVersionRegex =
			new System.Text.RegularExpressions.Regex(NewSpecVersionRegexString, System.Text.RegularExpressions.RegexOptions.IgnoreCase);

		/// <summary>
		/// Static field initializers run before this body, so the name tables are filled when these
		/// loops read them. The reverse maps are written with the indexer, so an id that appears
		/// under two names keeps the last one enumerated.
		/// </summary>
		static VIFTextIo()
		{
			foreach (var kvp in VIFTextOnlyFieldsToId)
			{
				// Only VIF_Product_Type is named without '$', matching its key in
				// VIFTextOnlyFieldsToId and the numeric pattern it is parsed with.
				if (kvp.Value == VIFTextOnlyId.VIF_Product_Type)
					VIFTextOnlyIdsToNames[kvp.Value] = kvp.Value.ToString();
				else
					VIFTextOnlyIdsToNames[kvp.Value] = "$" + kvp.Value.ToString();
			}

			// Reverse names come from the enum member names, so they keep the enum's casing rather
			// than the lowercase dictionary keys.
			foreach (var kvp in TextFieldNamesToIds)
				TextFieldIdsToNames[kvp.Value] = kvp.Value.ToString();

			// For Multi-Instance fields
			foreach (var kvp in TextFieldRegexStrings)
			{
				// Drops the leading '^' and trailing '$' anchors, leaving the literal text and the
				// capture groups.
				string textName = kvp.Key.Substring(1, kvp.Key.Length - 2);

				// Should only ever be one "first" and (maybe) one second group. No more than that.
				var parts = textName.Split(new[] { "(?<first>[0-9]+)", "(?<second>[0-9]+)" }, System.StringSplitOptions.None);

				// The parts are joined with '@' between them. For example,
				// ^SVID(?<first>[0-9]+)_mode(?<second>[0-9]+)_enter$ splits into SVID, _mode and
				// _enter and becomes SVID@_mode@_enter. ^USB4_Router_ID(?<first>[0-9]+)$ leaves an
				// empty last part and becomes USB4_Router_ID@.
				textName = "";

				// Put in canonical form now that $'s removed
				foreach (string part in parts)
				{
					// The test is on the string built so far, so an empty first part would get no
					// leading '@'. Every pattern here starts with literal text, so the first part
					// is never empty.
					if (textName != "") textName += "@";
					textName += part;
				}
				TextFieldIdsToNames[kvp.Value] = textName;
			}

			// Built in a second pass over the same table. IgnoreCase is what lets svid1_sop match
			// SVID(..)_SOP, because TryParseRegex receives the name as written, not lowercased.
			TextFieldRegexes = new System.Collections.Generic.Dictionary<System.Text.RegularExpressions.Regex, VIFId>();
			foreach (var kvp in TextFieldRegexStrings)
			{
				TextFieldRegexes.Add(
					new System.Text.RegularExpressions.Regex(kvp.Key, System.Text.RegularExpressions.RegexOptions.IgnoreCase),
					kvp.Value);
			}
		}

		// Field/Comment Parsing
		private static readonly char[] m_WhitespaceTrimChars = new[] { ' ', '\t', '\n' };
		/// <summary>
		/// Also strips semicolons, so a trailing comment written as ;; note is kept as note.
		/// </summary>
		private static readonly char[] m_WhitespaceCommentTrimChars = new[] { ' ', '\t', '\n', ';' };

		/// <summary>
		/// Splits one line into the field body and a trailing comment, treating a ';' inside the
		/// quoted span of a string value as part of the value. Every path returns true; the result
		/// is carried entirely by body and comment.
		/// </summary>
		private static bool ExtractComment(string input, out string body, out string comment)
		{
			body = "";
			comment = "";
			string str = input.Trim();

			// An empty or whitespace-only line leaves both outputs empty.
			if (str.Count() == 0)
				return true;

			// A leading ';' makes the whole line a comment, with all leading semicolons and the
			// whitespace after them removed.
			if (str[0] == ';')
			{
				str = str.TrimStart(';');
				comment = str.TrimStart();

				return true;
			}

			// The first and last quotes bound the quoted span. With no quotes both indices are -1,
			// and with a single quote they are equal.
			int firstStrLoc = str.IndexOf('\"');
			int secondStrLoc = str.LastIndexOf('\"');

			int semiLoc = str.IndexOf(';');
			if (semiLoc == -1)
			{
				body = str;
				return true;
			}

			// Zero or one quote means there is no span to protect, so the first ';' splits the
			// line.
			if (firstStrLoc == secondStrLoc)
			{
				SetBodyAndComment(str, semiLoc, out body, out comment);
				return true;
			}

			// A ';' before the opening quote or after the closing one lies outside the value. For
			// example, x: 1 ; "note" splits at its first ';'.
			if ((semiLoc < firstStrLoc) || (semiLoc > secondStrLoc))
			{
				SetBodyAndComment(str, semiLoc, out body, out comment);
				return true;
			}

			// If we're here, then we must have string with quotations containing semi-colon
			// So find case for semi-colon separating body from comment
			do
			{
				// Searches onward for the next ';'. When none is left, IndexOf returns -1, which
				// is not after firstStrLoc, so the loop stops. For example, $vendor_name: "A;B" ;
				// note skips the ';' inside the quotes, giving the body $vendor_name: "A;B" and
				// the comment note.
				semiLoc = str.IndexOf(';', semiLoc + 1);
			} while ((semiLoc > firstStrLoc) && (semiLoc < secondStrLoc));

			// Every ';' lies inside the quotes, so the whole line is the body.
			if (semiLoc == -1)
			{
				body = str;
				return true;
			}

			SetBodyAndComment(str, semiLoc, out body, out comment);
			return true;
		}

		/// <summary>
		/// Turns one line into a name, value and comment, returning true only when both name and
		/// value are non-empty. A blank or comment-only line returns false with the comment still
		/// set. Any exception is logged and reported as false.
		/// </summary>
		public static bool ParseParameter(string input, out string name, out string value, out string comment)
		{
			name = string.Empty;
			value = string.Empty;
			comment = string.Empty;

			try
			{
				string field;
				bool success = ExtractComment(input, out field, out comment);
				if (!success)
				{
					App.Log("Couldn't parse input text string '" + input + "'.", LogLevel.Normal);
					return false;
				}
				App.Log("Extracted field from input text string '" + input + "'\n  Field='" + field + "'\n  Comment='" + comment + "'", LogLevel.DebugHigh);

				if (field == "")
					return false;

				// Requires a colon after at least one name character. No colon gives -1 and a
				// leading colon gives 0, and both are rejected before any pattern is tried.
				if (field.IndexOf(':') < 1)
					return false;

				// The first character picks the pattern: '$' names need a quoted value, other
				// names need the numeric form. A failed match yields empty group values, which the
				// check below turns into false.
				var collection = ((field[0] == '$') ? m_StringFieldRegex : m_NumericFieldRegex).Match(field).Groups;
				name = collection["name"].Value;
				value = collection["value"].Value;

				// Trim string values in pretty much all cases
				value = value.Trim(m_WhitespaceTrimChars);

				// A quoted value that is empty or only spaces, such as $tid: "", fails here even
				// though the pattern matched.
				bool matches = ((name != string.Empty) && (value != string.Empty));
				App.Log("" + (matches ? "Successfully" : "Unsuccessfully") + " parsed field '" + field + "':\n" +
					"  Name=" + name + "\n" +
					"  Value='" + value + "'", (matches ? LogLevel.DebugHigh : LogLevel.Normal));
				return matches;
			}
			catch (System.Exception ex)
			{
				App.Log(ex, LogLevel.Normal);
			}
			return false;
		}

		/// <summary>
		/// Splits str at the semicolon index. The text before it, trimmed, becomes the body; the
		/// text after it, with trailing whitespace and leading whitespace or semicolons removed,
		/// becomes the comment.
		/// </summary>
		internal static void SetBodyAndComment(string str, int internalSemiLoc, out string internalBody, out string internalComment)
		{
			internalBody = string.Empty;
			internalComment = string.Empty;

			// An index of 0 or one at or past the end leaves both outputs empty. ExtractComment
			// never passes 0, because it handles a leading ';' before calling here.
			if (internalSemiLoc <= 0 || internalSemiLoc >= str.Count())
				return;

			internalComment = str.Substring(internalSemiLoc + 1);

			internalComment = internalComment.TrimEnd();
			internalComment = internalComment.TrimStart(m_WhitespaceCommentTrimChars);

			internalBody = str.Substring(0, internalSemiLoc);
			internalBody = internalBody.Trim();
		}

		/// <summary>
		/// Tries each compiled multi-instance pattern against the name and returns on the first one
		/// that matches. It gives that pattern's id and the captured numbers in order: one for
		/// single-index names, two for names like USB4_PCIe_Endpoint1_Device_ID2. With no match, id
		/// stays Unassigned and bundleNumbers is an empty list.
		/// </summary>
		private static bool TryParseRegex(string name, out VIFId id, out System.Collections.Generic.List<int> bundleNumbers)
		{
			bundleNumbers = new System.Collections.Generic.List<int>();

			id = VIFId.Unassigned;
			foreach (var kvp in TextFieldRegexes)
			{
				var groups = kvp.Key.Match(name).Groups;
				var firstString = groups["first"].Value;
				var secondString = groups["second"].Value;

				// A failed match leaves the group values empty, and every pattern requires digits
				// in 'first', so a non-empty first value means this pattern matched.
				if (firstString != string.Empty)
				{
					// int.Parse throws OverflowException for a digit run beyond int range. Nothing
					// here or in ReadVif catches it, so it leaves ReadVif after its finally block
					// runs.
					bundleNumbers.Add(int.Parse(firstString));
					if (secondString != string.Empty)
						bundleNumbers.Add(int.Parse(secondString));

					id = kvp.Value;
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Parses the whole text into a new VIF holding a single component. Lines are handled top
		/// to bottom, so each line's effect, including the specification format set on App, takes
		/// hold in file order. filePath supplies only the document's file name without its
		/// extension.
		/// </summary>
		public static VIF ReadVif(string filePath, string contents, bool componentOnly)
		{
			try
			{
				App.StartLogOpenMode();
				// Create document now.
				VIF vif = new VIF(new System.Collections.ObjectModel.ObservableCollection<ComponentBundle>())
				{
					FileName = System.IO.Path.GetFileNameWithoutExtension(filePath)
				};

				// Splitting on '\n' leaves a '\r' at the end of lines with Windows line endings,
				// which the Trim in ExtractComment removes.
				var splitLines = contents.Split('\n');

				ComponentBundle newComp = VIFDefs.MakeNewComponent(vif);
				// The product-level items are the schema's, shared by every read, so they start
				// empty, as in VIFXmlIo.GenerateVif.
				newComp.ClearProductLevelFields();

				foreach (string line in splitLines)
				{
					// Reset for each line, so a line that fails to parse, or names a
					// document-level or obsolete field, puts nothing into the component.
					VIFId foundFieldId = VIFId.Unassigned;
					System.Collections.Generic.List<int> bundleNumbers = null;

					if (ParseParameter(line, out string name, out string value, out string comment))
					{
						// Lowercasing matches the lowercase keys of the name tables. The pattern
						// lookup below receives the original name and relies on IgnoreCase
						// instead.
						string lowercaseName = name.ToLowerInvariant();

						// Even though we only let the use opt for VIF_Product_Type for v2 and higher,
						// we will still support seeing it here and processing it on open for > 1.8
						if (VIFTextOnlyFieldsToId.TryGetValue(lowercaseName, out VIFTextOnlyId textOnlyField))
						{
							switch (textOnlyField)
							{
								case VIFTextOnlyId.VIF_Producer:
									App.Log("Found VIF Producer version: \"" + value + "\".", LogLevel.DebugHigh);
									// The producer text is handed to App, and the version App
									// derives from it is copied onto the document.
									App.SetDocCreatedVersion(value);
									vif.AppVersion = App.DocAppVersion;
									break;

								case VIFTextOnlyId.VIF_Specification:
									{
										App.Log("Found VIF Specification version: \"" + value + "\".", LogLevel.DebugHigh);
										// A failed match exposes only group 0, so a count of one
										// or less means that pattern did not match. 'Revision' is
										// tried before 'Version', and if neither matches an empty
										// VersionNumber is stored.
										var groups = OldSpecVersionRegex.Match(value).Groups;
										if (groups.Count <= 1)
											groups = NewSpecVersionRegex.Match(value).Groups;

										if (groups.Count > 1)
											App.DocSpecificationVersion = new VersionNumber(groups[1].Value);
										else
											App.DocSpecificationVersion = new VersionNumber("");

										// Setup the right way to parse the input now
										App.SetSpecFormatSpecifier(App.DocSpecificationVersion);
										vif.SpecVersion = App.DocSpecificationVersion;
									}
									break;

								case VIFTextOnlyId.Vendor_Name:
									vif.Vendor_Name = value;
									break;

								case VIFTextOnlyId.Model_Part_Number:
									vif.Model_Part_Number = value;
									break;

								case VIFTextOnlyId.Product_Revision:
									vif.Product_Revision = value;
									break;

								case VIFTextOnlyId.TID:
									vif.TID = value;
									break;

								case VIFTextOnlyId.VIF_Product_Type:
									{
										// Numeric-pattern values can also be hex or YES/NO, which
										// long.TryParse rejects. So 0x1, YES or any other
										// non-decimal value becomes -1.
										bool success = long.TryParse(value, out long numericValue);
										vif.SetVifProductType(success ? numericValue : -1);
									}
									break;
							}
						}
						else if (TextFieldNamesToIds.TryGetValue(lowercaseName, out VIFId regularField))
						{
							App.Log("Found main level field with text name " + name, LogLevel.DebugHigh);
							// Single-instance field: bundleNumbers stays null when it reaches
							// GetFieldContainer.
							foundFieldId = regularField;
						}
						else if (TryParseRegex(name, out VIFId regexField, out bundleNumbers))
						{
							App.Log("Found Data Bundle field with text name " + name + ": Data Bundle Number count=" + bundleNumbers.Count.ToString() + ".", LogLevel.DebugHigh);
							// bundleNumbers now holds the one or two indices captured from the
							// name.
							foundFieldId = regexField;
						}
						else if (VIFDefs.StringToObsoleteVifId.TryGetValue(lowercaseName, out ObsoleteFieldAndType obsolete))
						{
							// Obsolete values are only stored in VIFDefs.ObsoleteFieldValues by
							// id. foundFieldId stays Unassigned, so nothing is written into the
							// component for them.
							App.Log("Found Data Bundle for obsolete field " + name + ".", LogLevel.Verbose);
							bool success = true;
							switch (obsolete.Type)
							{
								case ObsoleteFieldType.String:
									VIFDefs.ObsoleteFieldValues[obsolete.ObsoleteId] = new ObsoleteVifFields(value);
									break;

								case ObsoleteFieldType.Hex:
									// Hex obsolete values need a 0x or 0X prefix with hex digits
									// after it. The parsed number only serves as validation; the
									// digits are stored as an uppercase string, so 0x1a2b becomes
									// 1A2B.
									if (value.StartsWith("0x", System.StringComparison.OrdinalIgnoreCase)
										&& (long.TryParse(value.Substring(2), System.Globalization.NumberStyles.AllowHexSpecifier, null, out long outVal)))
									{
										VIFDefs.ObsoleteFieldValues[obsolete.ObsoleteId] = new ObsoleteVifFields(value.Substring(2).ToUpper());
									}
									else
									{
										success = false;
									}
									break;

								case ObsoleteFieldType.Numeric:
									// Decimal only, so a hex value such as 0x10 fails here and is
									// logged as unparsed.
									if (long.TryParse(value, out long numericValue))
									{
										VIFDefs.ObsoleteFieldValues[obsolete.ObsoleteId] = new ObsoleteVifFields(numericValue);
									}
									else
									{
										success = false;
									}
									break;

								case ObsoleteFieldType.YesNo:
									// YES and NO are compared case-insensitively and stored as 1
									// and 0. The numeric pattern admits only digits, hex or
									// YES/NO, so a digit or hex value falls into the failure
									// branch.
									if (value.ToLower() == "yes")
									{
										VIFDefs.ObsoleteFieldValues[obsolete.ObsoleteId] = new ObsoleteVifFields(1L);
									}
									else if (value.ToLower() == "no")
									{
										VIFDefs.ObsoleteFieldValues[obsolete.ObsoleteId] = new ObsoleteVifFields(0L);
									}
									else
									{
										success = false;
									}
									break;

								default:
									success = false;
									App.Log("Unexpected obsolete field type " + obsolete.Type.ToString(), LogLevel.Normal);
									break;
							}

							if (!success)
								App.Log("Couldn't parse obsolete " + obsolete.Type.ToString() + " field " + obsolete.ObsoleteId.ToString() + " (value = " + value + ").", LogLevel.Normal);
							else
								App.Log("Parsed obsolete " + obsolete.Type.ToString() + " field " + obsolete.ObsoleteId.ToString() + ".", LogLevel.DebugHigh);
						}
					}

					// For Universal fields and individual-Data Bundle fields, same code
					if (foundFieldId != VIFId.Unassigned)
					{
						// bundleNumbers is null for single-instance fields and holds one or two
						// indices for bundle fields. The lookup uses them to find the object in
						// newComp that receives the value, and a null result is only logged.
						var container = VIFDefs.GetFieldContainer(newComp, foundFieldId, bundleNumbers);
						if (container != null)
							VIFDefs.ParseInputField(FileType.Text, foundFieldId, value, container);
						else
							App.Log("Couldn't find data object that contains " + foundFieldId.ToString() + " field", LogLevel.Normal);
					}
				}
				// The component is added to the document only after every line has been read.
				vif.Components.Add(newComp);

				// The product level items are shared by every component made from the schema, so they
				// are pointed at this component, as VIFXmlIo.GenerateVif does, to be checked against
				// this VIF rather than the one read before it.
				VIFXmlIo.AttachProductLevelItems(newComp);

				// Should not have any valid UUTType settings, but fix Device defaults now, just in case
				VIFDefs.UpdateFromUutDeviceType(vif);

				// The values stored in VIFDefs.ObsoleteFieldValues are still present through these
				// load steps and are cleared only in the finally block that follows them.
				TextOnlyOnLoad(vif);

				// Only done for CR Comp Layout
				foreach (ComponentBundle comp in vif.Components)
				{
					VIFDefs.CallOnLoadFunctions(comp, true);
				}

				return vif;
			}
			finally
			{
				// The obsolete values belong to this file alone, so no later read applies them.
				VIFDefs.ObsoleteFieldValues.Clear();
				// Paired with StartLogOpenMode at the start of the read; the finally block ends
				// open mode even when parsing throws.
				App.StopLogOpenMode();
			}
		}

		// Does just enough to get us viewable VIFs in the UI. In 6.5 and earlier, we had convoluted UUT Type and
		// Component Format setting anyway. So...it's only valid post 6.5.
		private static void TextOnlyOnLoad(VIF vif)
		{
			// Applies only to documents whose specification version is below 2.0, where an
			// unselected Host_Supports_USB_Data that reports itself required is set to Yes. A
			// missing field or an existing selection ends the whole method, not just this
			// component's pass.
			foreach (var comp in vif.Components)
			{
				// VIF 6.5 Catch-all to set Host_Suppots_USB_Data for text VIFs
				if (vif.SpecVersion.IsLessThan(new VersionNumber("2.0")))
				{
					// The as cast yields null when the field is absent or is not a yes/no combo.
					var usb = comp.Field(VIFId.Host_Supports_USB_Data) as VIFFieldComboYesNo;

					if (usb == null) return;
					if (usb.NumericValue != VIFFieldComboYesNo.NO_SELECTION) return;

					if (usb.IsRequired())
						usb.NumericValue = (int)Value.Yes;
				}
			}
		}

		// Find a non-colliding name. Can't use File.GetTempFileName(), as it actually creates the file before returning
		private static string GenerateUnusedFileName(string candidate)
		{
			// Returns the candidate unchanged when no file exists there. Otherwise it adds _2, _3
			// and so on before the extension until a free name is found.
			if (!System.IO.File.Exists(candidate))
				return candidate;

			string extension = System.IO.Path.GetExtension(candidate);
			// With no extension, GetExtension gives an empty string and basePath is the whole
			// candidate, so out becomes out_2.
			string basePath = candidate.Substring(0, candidate.Length - extension.Length);

			int attempt = 1;
			string uniquePath = "";

			do
			{
				// attempt starts at 1 and is pre-incremented, so the first name tried ends in _2.
				// If out.txt is taken, the next tries are out_2.txt, then out_3.txt.
				uniquePath = string.Format("{0}_{1}{2}", basePath, ++attempt, extension);
			} while (System.IO.File.Exists(uniquePath));

			return uniquePath;
		}

		/// <summary>
		/// Writes contents to candidatePath, or to the next free suffixed name if that file exists,
		/// and reports the path used through actualName. The return value tells whether a file
		/// exists at actualName after writing.
		/// </summary>
		public static bool Write(string candidatePath, string contents, out string actualName)
		{
			actualName = GenerateUnusedFileName(candidatePath);

			// Each '\n'-separated piece becomes one line, and WriteAllLines ends every line with
			// the system newline. A trailing '\n' in contents therefore adds one more empty line
			// at the end of the file.
			var lines = contents.Split('\n');
			System.IO.File.WriteAllLines(actualName, lines);

			return System.IO.File.Exists(actualName);
		}
	}
}
