/*
 * Window for editing one source PDO, including its over-current and under-voltage protection
 * settings. Construction records the owning dialog and exposes the OK and Cancel buttons from the
 * XAML. AttachControls then registers each input and its label with the owner's data bundle under
 * a VIFId. Choice fields use a combo wrapper and typed values use an edit wrapper. AttachControls
 * reads TheOwner, so it depends on the constructor having run first.
 */
using System.Windows;
using System.Windows.Controls;

namespace XmlVifEditor
{
    public partial class DlgPdoSource : Window, IAttachable
    {
        private VIFDataBundleDialog TheOwner { get; }

        public Button OkButton { get; }

        public Button CancelButton { get; }

        public DlgPdoSource(VIFDataBundleDialog owner)
        {
            TheOwner = owner;
            InitializeComponent();
            // These are read after InitializeComponent because that call creates ButtonOk and
            // ButtonCancel; before it they are null.
            OkButton = ButtonOk;
            CancelButton = ButtonCancel;
        }

        public void AttachControls()
        {
            // Supply type, peak current and UV threshold type are bound as combo controls, and
            // every other field here is a free-text edit.
            TheOwner.DataBundle.StartupControl(VIFId.Src_PDO_Supply_Type, new ControlInterfaceCombo(ComboSrcPdoSupplyType, LabelSrcPdoSupplyType));
            TheOwner.DataBundle.StartupControl(VIFId.Src_PDO_Peak_Current, new ControlInterfaceCombo(ComboSrcPdoPeakCurrent, LabelSrcPdoPeakCurrent));
            TheOwner.DataBundle.StartupControl(VIFId.Src_PDO_Voltage, new ControlInterfaceEdit(EditSrcPdoVoltage, LabelSrcPdoVoltage));
            TheOwner.DataBundle.StartupControl(VIFId.Src_PDO_Max_Current, new ControlInterfaceEdit(EditSrcPdoMaxCurrent, LabelSrcPdoMaxCurrent));
            TheOwner.DataBundle.StartupControl(VIFId.Src_PDO_Min_Voltage, new ControlInterfaceEdit(EditSrcPdoMinVoltage, LabelSrcPdoMinVoltage));
            TheOwner.DataBundle.StartupControl(VIFId.Src_PDO_Max_Voltage, new ControlInterfaceEdit(EditSrcPdoMaxVoltage, LabelSrcPdoMaxVoltage));
            TheOwner.DataBundle.StartupControl(VIFId.Src_PDO_Max_Power, new ControlInterfaceEdit(EditSrcPdoMaxPower, LabelSrcPdoMaxPower));
            TheOwner.DataBundle.StartupControl(VIFId.Src_PD_OCP_OC_Debounce, new ControlInterfaceEdit(EditSrcPdOcpOcDebounce, LabelSrcPdOcpOcDebounce));
            TheOwner.DataBundle.StartupControl(VIFId.Src_PD_OCP_OC_Threshold, new ControlInterfaceEdit(EditSrcPdOcpOcThreshold, LabelSrcPdOcpOcThreshold));
            TheOwner.DataBundle.StartupControl(VIFId.Src_PD_OCP_UV_Debounce, new ControlInterfaceEdit(EditSrcPdOcpUvDebounce, LabelSrcPdOcpUvDebounce));
            TheOwner.DataBundle.StartupControl(VIFId.Src_PD_OCP_UV_Threshold_Type, new ControlInterfaceCombo(ComboSrcPdOcpUvThresholdType, LabelSrcPdOcpUvThresholdType));
            TheOwner.DataBundle.StartupControl(VIFId.Src_PD_OCP_UV_Threshold, new ControlInterfaceEdit(EditSrcPdOcpUvThreshold, LabelSrcPdOcpUvThreshold));
        }
    }
}
