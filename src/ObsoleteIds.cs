/*
 * Lists obsolete VIF field identifiers, and four value kinds (string, hex, numeric and yes/no) for
 * typing such fields.
 */
using System;

namespace XmlVifEditor
{
    public enum ObsoleteFieldType
    {
        String,
        Hex,
        Numeric,
        YesNo
    }
    public enum ObsoleteVIFId
    {
        Product_Name,

        Version_Info,

        Externally_Powered,

        Type_C_Host_Speed,

        Type_C_Device_Speed,

        Type_C_Battery_Powered,

        Type_C_BC_1_2_Support,

        Product_Type_SOP,

        UUT_Device_Type,

        Type_C_Is_Alt_Mode_Device,

        Product_Total_Source_Power,

        Cable_SOP_PP_controller,

        FR_Swap_Reqd_Type_C_Current,

        FR_Swap_Supported_As_Source
    }
}
