using System.Windows;
using System.Windows.Controls;

namespace XmlVifEditor
{
    /// <summary>
    /// Defines ID element IDs for VIF text only.
    /// </summary>
    public enum VIFTextOnlyId
    {
        /// <summary>
        /// Values follow declaration order from zero, so reordering members changes their numbers.
        /// </summary>
        VIF_Specification,
        VIF_Producer,
        Vendor_Name,
        Model_Part_Number,
        Product_Revision,
        TID,
        /// <summary>
        /// This member shares its name with VIFId.VIF_Product_Type, but it belongs to a different
        /// type with a different value.
        /// </summary>
        VIF_Product_Type,
    }
}
