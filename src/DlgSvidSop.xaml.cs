/*
 * Dialog for editing one SOP SVID entry of an owner's data bundle. AttachControls binds its SVID,
 * fixed-modes and mode-count controls to the owner's DataBundle. InitControlSet builds the control
 * set for the SVID's nested list of modes: each mode is edited in a DlgSvidModeSop and summarised
 * on one line by the local MakeString.
 */
using System.Windows;
using System.Windows.Controls;

namespace XmlVifEditor
{
  //-----------------------------------------------------------------
  public partial class DlgSvidSop : Window, IAttachable, IControlSetOwner
  {
    //-----------------------------------------------------------------
    private VIFDataBundleDialog TheOwner { get; }

    public Button OkButton { get; }
    public Button CancelButton { get; }

    //-----------------------------------------------------------------
    public DlgSvidSop(VIFDataBundleDialog owner)
    {
      this.TheOwner = owner;

      InitializeComponent();

      OkButton = ButtonOk;
      CancelButton = ButtonCancel;
    }

    //-----------------------------------------------------------------
    public void AttachControls()
    {
      TheOwner.DataBundle.StartupControl(VIFId.SVID_SOP, new ControlInterfaceEdit(EditSvidSop, LabelSvidSop));
      TheOwner.DataBundle.StartupControl(VIFId.SVID_Modes_Fixed_SOP, new ControlInterfaceCombo(ComboSvidModesFixedSop, LabelSvidModesFixedSop));
      TheOwner.DataBundle.StartupControl(VIFId.SVID_Num_Modes_Min_SOP, new ControlInterfaceEdit(EditSvidNumModesMinSop, LabelSvidNumModesMinSop));
      TheOwner.DataBundle.StartupControl(VIFId.SVID_Num_Modes_Max_SOP, new ControlInterfaceEdit(EditSvidNumModesMaxSop, LabelSvidNumModesMaxSop));
    }

    //-----------------------------------------------------------------
    public DataBundleControlSet InitControlSet(DataBundle data)
    {
      // Builds the one-line summary shown for one mode bundle in the list.
      string MakeString(DataBundle dataBundle)
      {
        var modeEnterField = (VIFFieldComboYesNo)dataBundle.Field(VIFId.SVID_Mode_Enter_SOP);
        var maskField = (VIFFieldString)dataBundle.Field(VIFId.SVID_Mode_Recog_Mask_SOP);
        var valueField = (VIFFieldString)dataBundle.Field(VIFId.SVID_Mode_Recog_Value_SOP);
        var fixedModesField = (VIFFieldComboYesNo)VIFDefs.GetItem(VIFId.SVID_Modes_Fixed_SOP, dataBundle);

        string beginString = "SVID Mode " + dataBundle.BundleNumber + ": ";

        string modeContent = "";
        // The summary depends on the fixed-modes value. Yes shows the mode-enter value, with "--"
        // passed to GetStringRepresentation. No shows text built from the mask and value fields.
        // NO_SELECTION shows a placeholder, and any other value throws. For example, bundle number
        // 2 with fixed modes No reads "SVID Mode 2: " followed by the mask and value text.
        switch (fixedModesField.NumericValue)
        {
          case Value.Yes:
            {
              modeContent = $"mode enter: {modeEnterField.GetStringRepresentation("--")}.";
              break;
            }

          case Value.No:
            {
              modeContent = VIFDefs.MakeNonFixedModeStringContent(maskField, valueField);
              break;
            }

          case VIFFieldComboYesNo.NO_SELECTION:
            {
              modeContent = "<unknown mode>";
              break;
            }

          default:
            {
              throw new VIFEditBadArgumentsException($"Unexpected value " +
                $"{fixedModesField.NumericValue}  for {VIFId.SVID_Modes_Fixed_SOP} field");
            }
        }

        return $"{beginString}{modeContent}";

      }

      // The mode list takes its component level from the owner's bundle but its data from the
      // bundle passed in. New or edited entries open through the DlgSvidModeSop factory.
      return new DataBundleControlSet(BundleId.SOPSVIDModeList, TheOwner.DataBundle.ComponentLevel, this,
        DocsSopSvidModesTitle, DocsSopSvidModesItems,
        DocsSopSvidModesAdd, DocsSopSvidModesEdit, DocsSopSvidModesInsert, DocsSopSvidModesDelete,
        DocsSopSvidModesClear,
        dlg => new DlgSvidModeSop(dlg),
        MakeString, data, "SOP SVID Mode", null);
    }

  }
}
