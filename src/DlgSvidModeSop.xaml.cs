/*
 * Dialog for editing one SOP SVID mode entry of an owner's data bundle. AttachControls binds the
 * mode-enter combo box and the recognition mask and value boxes, each with its label, to the
 * matching fields of the owner's DataBundle. The OK and Cancel buttons are exposed for the owner
 * to use.
 */
using System.Windows;
using System.Windows.Controls;

namespace XmlVifEditor
{
  //-----------------------------------------------------------------
  public partial class DlgSvidModeSop : Window, IAttachable
  {
    //-----------------------------------------------------------------
    private VIFDataBundleDialog TheOwner { get; }

    public Button OkButton { get; }
    public Button CancelButton { get; }

    //-----------------------------------------------------------------
    public DlgSvidModeSop(VIFDataBundleDialog owner)
    {
      this.TheOwner = owner;

      InitializeComponent();

      OkButton = ButtonOk;
      CancelButton = ButtonCancel;
    }

    //-----------------------------------------------------------------
    public void AttachControls()
    {
      // The yes/no mode-enter field is wrapped with ControlInterfaceCombo, while the two text
      // fields use ControlInterfaceEdit.
      TheOwner.DataBundle.StartupControl(VIFId.SVID_Mode_Enter_SOP, new ControlInterfaceCombo(ComboSvidModeEnterSop, LabelSvidModeEnterSop));
      TheOwner.DataBundle.StartupControl(VIFId.SVID_Mode_Recog_Mask_SOP, new ControlInterfaceEdit(EditSvidModeRecogMaskSop, LabelSvidModeRecogMaskSop));
      TheOwner.DataBundle.StartupControl(VIFId.SVID_Mode_Recog_Value_SOP, new ControlInterfaceEdit(EditSvidModeRecogValueSop, LabelSvidModeRecogValueSop));
    }
  }
}
