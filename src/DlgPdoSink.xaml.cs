/*
 * Window for editing one sink PDO: it links the supply-type, voltage, power and current inputs,
 * each with its label, to fields of the owning dialog's data bundle. The constructor records the
 * owner and exposes the OK and Cancel buttons. AttachControls then wires all six fields, so it can
 * only run after construction.
 */
using System.Windows;
using System.Windows.Controls;

namespace XmlVifEditor
{
    public partial class DlgPdoSink : Window, IAttachable
    {
        private VIFDataBundleDialog TheOwner { get; }

        public Button OkButton { get; }

        public Button CancelButton { get; }

        public DlgPdoSink(VIFDataBundleDialog owner)
        {
            TheOwner = owner;
            InitializeComponent();
            // ButtonOk and ButtonCancel are only created by InitializeComponent, so reading them
            // any earlier would store null in these properties.
            OkButton = ButtonOk;
            CancelButton = ButtonCancel;
        }

        public void AttachControls()
        {
            TheOwner.DataBundle.StartupControl(VIFId.Snk_PDO_Supply_Type, new ControlInterfaceCombo(ComboSnkPdoSupplyType, LabelSnkPdoSupplyType));
            TheOwner.DataBundle.StartupControl(VIFId.Snk_PDO_Voltage, new ControlInterfaceEdit(EditSnkPdoVoltage, LabelSnkPdoVoltage));
            TheOwner.DataBundle.StartupControl(VIFId.Snk_PDO_Op_Power, new ControlInterfaceEdit(EditSnkPdoOpPower, LabelSnkPdoOpPower));
            TheOwner.DataBundle.StartupControl(VIFId.Snk_PDO_Min_Voltage, new ControlInterfaceEdit(EditSnkPdoMinVoltage, LabelSnkPdoMinVoltage));
            TheOwner.DataBundle.StartupControl(VIFId.Snk_PDO_Max_Voltage, new ControlInterfaceEdit(EditSnkPdoMaxVoltage, LabelSnkPdoMaxVoltage));
            TheOwner.DataBundle.StartupControl(VIFId.Snk_PDO_Op_Current, new ControlInterfaceEdit(EditSnkPdoOpCurrent, LabelSnkPdoOpCurrent));
        }
    }
}
