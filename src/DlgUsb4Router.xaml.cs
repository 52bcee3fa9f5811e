/*
 * A WPF window that edits a USB4 router's VIF fields, which live in the data bundle of the
 * VIFDataBundleDialog that owns it. The constructor keeps the owner, builds the XAML controls and
 * exposes the Ok and Cancel buttons. AttachControls reads those named controls, so it can only run
 * after construction; it ties each input and its label to a field id in the owner's bundle.
 * InitControlSet builds the PCIe endpoint list, whose entries are edited in a DlgPcieEndpoint and
 * summarized in the list box by MakeString.
 */
namespace XmlVifEditor
{
    using System.Windows;
    using System.Windows.Controls;

    public partial class DlgUsb4Router : Window, IAttachable, IControlSetOwner
    {
        private VIFDataBundleDialog TheOwner { get; }

        public Button OkButton { get; }

        public Button CancelButton { get; }

        public DlgUsb4Router(VIFDataBundleDialog owner)
        {
            TheOwner = owner;
            // InitializeComponent creates ButtonOk and ButtonCancel, so the two assignments below
            // must follow it or the properties would be null.
            InitializeComponent();
            OkButton = ButtonOk;
            CancelButton = ButtonCancel;
        }

        public void AttachControls()
        {
            // Each call pairs a VIF field id with a wrapper around its input control and label;
            // the three yes/no style fields (TBT3 not supported, PCIe wake, USB3 wake) use combo
            // boxes, and all the others use text edits.
            TheOwner.DataBundle.StartupControl(VIFId.USB4_Router_ID, new ControlInterfaceEdit(EditUsb4RouterId, LabelUsb4RouterId));
            TheOwner.DataBundle.StartupControl(VIFId.USB4_Silicon_VID, new ControlInterfaceEdit(EditUsb4SiliconVid, LabelUsb4SiliconVid));
            TheOwner.DataBundle.StartupControl(VIFId.USB4_Num_Lane_Adapters, new ControlInterfaceEdit(EditUsb4NumLaneAdapters, LabelUsb4NumLaneAdapters));
            TheOwner.DataBundle.StartupControl(VIFId.USB4_Num_USB3_DN_Adapters, new ControlInterfaceEdit(EditUsb4NumUsb3DnAdapters, LabelUsb4NumUsb3DnAdapters));
            TheOwner.DataBundle.StartupControl(VIFId.USB4_Num_DP_IN_Adapters, new ControlInterfaceEdit(EditUsb4NumDpInAdapters, LabelUsb4NumDpInAdapters));
            TheOwner.DataBundle.StartupControl(VIFId.USB4_Num_DP_OUT_Adapters, new ControlInterfaceEdit(EditUsb4NumDpOutAdapters, LabelUsb4NumDpOutAdapters));
            TheOwner.DataBundle.StartupControl(VIFId.USB4_Num_PCIe_DN_Adapters, new ControlInterfaceEdit(EditUsb4NumPcieDnAdapters, LabelUsb4NumPcieDnAdapters));
            TheOwner.DataBundle.StartupControl(VIFId.USB4_TBT3_Not_Supported, new ControlInterfaceCombo(ComboUsb4Tbt3NotSupported, LabelUsb4Tbt3NotSupported));
            TheOwner.DataBundle.StartupControl(VIFId.USB4_PCIe_Wake_Supported, new ControlInterfaceCombo(ComboUsb4PcieWakeSupported, LabelUsb4PcieWakeSupported));
            TheOwner.DataBundle.StartupControl(VIFId.USB4_USB3_Wake_Supported, new ControlInterfaceCombo(ComboUsb4Usb3WakeSupported, LabelUsb4Usb3WakeSupported));
            TheOwner.DataBundle.StartupControl(VIFId.USB4_Num_Unused_Adapters, new ControlInterfaceEdit(EditUsb4NumUnusedAdapters, LabelUsb4NumUnusedAdapters));
            TheOwner.DataBundle.StartupControl(VIFId.USB4_TBT3_VID, new ControlInterfaceEdit(EditUsb4Tbt3Vid, LabelUsb4Tbt3Vid));
            TheOwner.DataBundle.StartupControl(VIFId.USB4_PCIe_Switch_Vendor_ID, new ControlInterfaceEdit(EditUsb4PcieSwitchVendorId, LabelUsb4PcieSwitchVendorId));
            TheOwner.DataBundle.StartupControl(VIFId.USB4_PCIe_Switch_Device_ID, new ControlInterfaceEdit(EditUsb4PcieSwitchDeviceId, LabelUsb4PcieSwitchDeviceId));
            TheOwner.DataBundle.StartupControl(VIFId.USB4_Num_PCIe_Endpoints, new ControlInterfaceEdit(EditUsb4NumPcieEndpoints, LabelUsb4NumPcieEndpoints));
        }

        /// <summary>
        /// Builds the PCIe endpoint list from the list box and its five buttons. Each entry is
        /// edited in a DlgPcieEndpoint and shown by MakeString.
        /// </summary>
        public DataBundleControlSet InitControlSet(DataBundle data)
        {
            // The component level comes from the owner's bundle, not from the data argument; the
            // list takes the title, the items box and the five buttons, a factory for the
            // per-entry dialog, the text formatter, the data, the label "PCIe Endpoint" and a
            // final null.
            return new DataBundleControlSet(BundleId.PCIeEndpointList, TheOwner.DataBundle.ComponentLevel, this, DocsPcieEndpointsTitle, DocsPcieEndpointsItems,
                DocsPcieEndpointsAdd, DocsPcieEndpointsEdit, DocsPcieEndpointsInsert, DocsPcieEndpointsDelete, DocsPcieEndpointsClear,
                dlg => new DlgPcieEndpoint(dlg), dataBundle => MakeString(dataBundle), data, "PCIe Endpoint", null);
        }

        private static string MakeString(DataBundle dataBundle)
        {
            // The direct casts require both fields to be VIFFieldHexDigits, or an
            // InvalidCastException is thrown.
            var vendorIdField = (VIFFieldHexDigits)dataBundle.Field(VIFId.USB4_PCIe_Endpoint_Vendor_ID);
            var deviceIdField = (VIFFieldHexDigits)dataBundle.Field(VIFId.USB4_PCIe_Endpoint_Device_ID);

            const string title = "PCIe Endpoint: ";
            var vendorIdVal = vendorIdField.StringValue;
            // A missing device ID field shows "XXXXX", while an empty value in either field shows
            // "----"; for vendor "1A2B" and an empty device ID the result is "PCIe Endpoint:
            // Vendor ID: 1A2B, Device ID: ----", with two spaces because the title already ends in
            // one.
            var deviceIdVal = deviceIdField?.StringValue ?? "XXXXX";
            return $"{title} Vendor ID: {(string.IsNullOrEmpty(vendorIdVal) ? "----" : vendorIdVal)}, Device ID: {(string.IsNullOrEmpty(deviceIdVal) ? "----" : deviceIdVal)}";
        }
    }
}
