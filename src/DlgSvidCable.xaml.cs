/*
 * Window for a cable's SVID settings that also builds the control set for the cable's list of SVID
 * modes. AttachControls binds the SVID value, the fixed-modes choice and the mode-count limits to
 * the owner's data bundle. InitControlSet packages two local functions into a
 * DataBundleControlSet. One opens a DlgSvidModeCable to edit a single mode, and the other renders
 * a mode bundle as a one-line summary for the list.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace XmlVifEditor
{
    public partial class DlgSvidCable : Window, IAttachable, IControlSetOwner
    {
        private VIFDataBundleDialog TheOwner { get; }

        public Button OkButton { get; }

        public Button CancelButton { get; }

        public DlgSvidCable(VIFDataBundleDialog owner)
        {
            TheOwner = owner;
            InitializeComponent();
            OkButton = ButtonOk;
            CancelButton = ButtonCancel;
        }

        public void AttachControls()
        {
            TheOwner.DataBundle.StartupControl(VIFId.SVID, new ControlInterfaceEdit(EditSvid, LabelSvid));
            TheOwner.DataBundle.StartupControl(VIFId.SVID_Modes_Fixed, new ControlInterfaceCombo(ComboSvidModesFixed, LabelSvidModesFixed));
            TheOwner.DataBundle.StartupControl(VIFId.SVID_Num_Modes_Min, new ControlInterfaceEdit(EditSvidNumModesMin, LabelSvidNumModesMin));
            TheOwner.DataBundle.StartupControl(VIFId.SVID_Num_Modes_Max, new ControlInterfaceEdit(EditSvidNumModesMax, LabelSvidNumModesMax));
        }

        public DataBundleControlSet InitControlSet(DataBundle data)
        {
            String MakeString(DataBundle dataBundle)
            {
                // Each cast assumes the field has exactly this type; any other type makes the cast
                // throw InvalidCastException.
                var modeEnter = (VIFFieldComboYesNo)dataBundle.Field(VIFId.SVID_Mode_Enter);
                var recMask = (VIFFieldString)dataBundle.Field(VIFId.SVID_Mode_Recog_Mask);
                var recValue = (VIFFieldString)dataBundle.Field(VIFId.SVID_Mode_Recog_Value);
                var modesFixed = (VIFFieldComboYesNo)VIFDefs.GetItem(VIFId.SVID_Modes_Fixed, dataBundle);

                var retStr = "SVID Mode " + dataBundle.BundleNumber.ToString() + ": ";
                var contentStr = "";

                // With no choice made the mode shows as unknown, with No it is described from the
                // recognition mask and value, and with Yes from the mode-enter field; e.g. bundle
                // 3 set to Yes gives "SVID Mode 3: mode enter: " followed by that field's text and
                // a period.
                switch (modesFixed.NumericValue)
                {
                    case VIFFieldComboYesNo.NO_SELECTION:
                        contentStr = "<unknown mode>";
                        break;
                    case Value.No:
                        contentStr = VIFDefs.MakeNonFixedModeStringContent(recMask, recValue);
                        break;
                    case Value.Yes:
                        contentStr = "mode enter: " + modeEnter.GetStringRepresentation("--") + ".";
                        break;
                    default:
                        // Any other value is rejected with an exception that names the value and
                        // the field.
                        throw new VIFEditBadArgumentsException("Unexpected value " + modesFixed.NumericValue.ToString() + "  for " + VIFId.SVID_Modes_Fixed.ToString() + " field");
                }

                return retStr + contentStr;
            }

            Window MkDialog(VIFDataBundleDialog dlg) => new DlgSvidModeCable(dlg);

            // The component level comes from this dialog's own bundle, while data is the bundle
            // the list works on; "Cable SVID Mode" and a null final argument are passed as they
            // stand.
            return new DataBundleControlSet(
                BundleId.CableSVIDModeList,
                TheOwner.DataBundle.ComponentLevel,
                this,
                DocsCableSvidModesTitle,
                DocsCableSvidModesItems,
                DocsCableSvidModesAdd,
                DocsCableSvidModesEdit,
                DocsCableSvidModesInsert,
                DocsCableSvidModesDelete,
                DocsCableSvidModesClear,
                MkDialog,
                MakeString,
                data,
                "Cable SVID Mode",
                null
            );
        }
    }
}
