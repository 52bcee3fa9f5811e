/*
 * Dialog for editing one USB4 PCIe endpoint entry of a data bundle that belongs to a
 * VIFDataBundleDialog. It exposes its OK and Cancel buttons, and AttachControls binds the vendor
 * ID, device ID and class code boxes, with their labels, to the matching fields of the owner's
 * DataBundle.
 */
using System.Windows;
using System.Windows.Controls;

namespace XmlVifEditor
{
  //-----------------------------------------------------------------
  public partial class DlgPcieEndpoint : Window, IAttachable
  {
    //-----------------------------------------------------------------
    private VIFDataBundleDialog TheOwner { get; }

    public Button OkButton { get; }
    public Button CancelButton { get; }

    //-----------------------------------------------------------------
    public DlgPcieEndpoint(VIFDataBundleDialog owner)
    {
      this.TheOwner = owner;

      InitializeComponent();

      // The buttons are captured after InitializeComponent, because the named XAML fields are
      // unset before it runs.
      OkButton = ButtonOk;
      CancelButton = ButtonCancel;
    }

    //-----------------------------------------------------------------
    public void AttachControls()
    {
      TheOwner.DataBundle.StartupControl(VIFId.USB4_PCIe_Endpoint_Vendor_ID, new ControlInterfaceEdit(EditUsb4PcieEndpointVendorId, LabelUsb4PcieEndpointVendorId));
      TheOwner.DataBundle.StartupControl(VIFId.USB4_PCIe_Endpoint_Device_ID, new ControlInterfaceEdit(EditUsb4PCIeEndpointDeviceId, LabelUsb4PCIeEndpointDeviceId));
      TheOwner.DataBundle.StartupControl(VIFId.USB4_PCIe_Endpoint_Class_Code, new ControlInterfaceEdit(EditUsb4PcieEndpointClassCode, LabelUsb4PcieEndpointClassCode));
    }
  }
}
