/*
 * A WPF dialog that connects the cable SVID mode fields to its owner's data bundle. The
 * constructor stores the owner, builds the XAML controls, then exposes the OK and Cancel buttons
 * through IAttachable. AttachControls registers each input, with its label, under a VIF
 * identifier, so the owner's DataBundle must be set before it is called.
 */
using System.Windows;
using System.Windows.Controls;


namespace XmlVifEditor
{
    /// <summary>
    /// Interaction logic for DlgSvidModeCable.xaml
    /// </summary>
    public partial class DlgSvidModeCable : Window, IAttachable
    {
        #region Attriubutes
        private VIFDataBundleDialog TheOwner { get; }
        public Button OkButton { get; }
        public Button CancelButton { get; }
        #endregion

        /// <summary>
        /// Constructor for the DlgSvidModeCable class.
        /// </summary>
        /// <param name="owner"></param>
        public DlgSvidModeCable(VIFDataBundleDialog owner)
        {
            this.TheOwner = owner;

            // Must run before the button assignments below, because it creates ButtonOk and
            // ButtonCancel from the XAML.
            InitializeComponent();

            this.OkButton = this.ButtonOk;
            this.CancelButton = this.ButtonCancel;
        }
        public void AttachControls()
        {
            // Each call hands the bundle an input control and its label together, keyed by one VIF
            // identifier.
            this.TheOwner.DataBundle.StartupControl(VIFId.SVID_Mode_Enter, new ControlInterfaceCombo(
                                                                                this.ComboSvidModeEnter,
                                                                                this.LabelSvidModeEnter));
            this.TheOwner.DataBundle.StartupControl(VIFId.SVID_Mode_Recog_Mask, new ControlInterfaceEdit(
                                                                                this.EditSvidModeRecogMask,
                                                                                this.LabelSvidModeRecogMask));
            this.TheOwner.DataBundle.StartupControl(VIFId.SVID_Mode_Recog_Value, new ControlInterfaceEdit(
                                                                                this.EditSvidModeRecogValue,
                                                                                this.LabelSvidModeRecogValue));
        }

    }
}
