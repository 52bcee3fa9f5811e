/*
 * Sets up and drives the main editor window. The constructor changes tooltip defaults for all
 * controls, binds the VifViewModel, shows the debug button only in debug mode, wraps TabCtrlMain
 * in a VIFTabControl and calls InitializeFields. InitializeFields adds twenty VIFTabItem objects,
 * each with the VIFField dictionary that its Init...TabFields method filled through VIFDefs
 * helpers. It then builds five list-editing DataBundleControlSet objects, registers each with the
 * current component, attaches each to its tab, and has VIFDefs finish and validate its
 * definitions. Button handlers pass work to the view model, and the Closing handler uses
 * ExitByCancel, ClearBit and DirtyBit to prompt, save or close.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Diagnostics;
using System.Windows.Input;

namespace XmlVifEditor
{
    public partial class MainWindow
    {
        #region Members

        /// <summary>
        /// Wrapper around the XAML tab control TabCtrlMain. It has only a getter, so only the
        /// constructor can set it. The constructor does so before InitializeFields adds tab items
        /// to it, and it also publishes the same object as VIFDefs.VIFTabControl so code outside
        /// this window reaches the same instance.
        /// </summary>
        public VIFTabControl TheVifTabControl { get; }

        /// <summary>
        /// Typed view of DataContext. The 'as' cast yields null when DataContext is not a
        /// VifViewModel, and the click handlers below use it without a null check. The constructor
        /// must therefore receive a non-null view model, and nothing may replace DataContext with
        /// another type afterwards.
        /// </summary>
        private VifViewModel ViewModel => DataContext as VifViewModel;

        /// <summary>
        /// Tells the Closing handler which path to take. It starts true, so closing with the
        /// window's own close box is treated like Cancel, which prompts when there are unsaved
        /// changes. Only BtnExit_Click sets it false, which asks Closing to save before the window
        /// goes.
        /// </summary>
        private bool ExitByCancel { get; set; } = true;

        #endregion

        #region Static Methods

        /// <summary>
        /// Runs once from the constructor, after TheVifTabControl exists. Order matters here. The
        /// root definition is finished first. All tab items are added before any control set is
        /// attached, because attaching looks the tab up by its VIFTabItemId. The final finish and
        /// validate calls come last, so they see every field and control set registered above.
        /// </summary>
        private void InitializeFields()
        {
            // DataBundle root item is finished here to include nested component data, when
            // it would not have seen that data when it was initializing itself in its constructor.
            VIFDefs.InitRootContainerDef();

            // The first tab gets an empty field dictionary, so no VIFField is registered for it
            // here. All later tabs receive a dictionary filled by their own Init method.
            TheVifTabControl.AddItem(
                                     new VIFTabItem(TabSelectProductType,
                                                    VIFTabItemId.SelectProductType,
                                                    new Dictionary<VIFId, VIFField>()
                                                   )
                                    );
            // Each following tab repeats one pattern. An Init...TabFields method fills a new
            // dictionary through VIFDefs helpers, and that dictionary is handed to a VIFTabItem
            // together with the XAML TabItem and the tab's VIFTabItemId. The tabs are added in the
            // order they appear in this method.
            Dictionary<VIFId, VIFField> productFields = InitVIFProductTabFields();
            TheVifTabControl.AddItem(
                                     new VIFTabItem(TabVifProduct,
                                                    VIFTabItemId.VIFProduct,
                                                    productFields
                                                   )
                                    );
            // Component-level tab. Its fields are all registered as conditional, unlike the two
            // product tabs, whose fields pass conditional false.
            Dictionary<VIFId, VIFField> componentFields = InitVIFComponentTabFields();
            TheVifTabControl.AddItem(
                                     new VIFTabItem(TabVifComponent,
                                                    VIFTabItemId.VIFComponent,
                                                    componentFields
                                                   )
                                    );
            Dictionary<VIFId, VIFField> generalPdFields = InitGeneralPdTabFields();
            TheVifTabControl.AddItem(
                                     new VIFTabItem(TabGeneralPD,
                                                    VIFTabItemId.GeneralPD,
                                                    generalPdFields
                                                   )
                                    );
            Dictionary<VIFId, VIFField> usbTypeCFields = InitUsbTypeCTabFields();
            TheVifTabControl.AddItem(
                                     new VIFTabItem(TabUSBTypeC,
                                                    VIFTabItemId.USBTypeC,
                                                    usbTypeCFields
                                                   )
                                    );
            Dictionary<VIFId, VIFField> usb4Fields = InitUsb4TabFields();
            TheVifTabControl.AddItem(
                                     new VIFTabItem(TabUsb4,
                                                    VIFTabItemId.USB4,
                                                    usb4Fields
                                                   )
                                    );
            // The USB4 Product tab also receives the USB4 router control set further down, next to
            // the plain fields returned here.
            Dictionary<VIFId, VIFField> usb4ProductFields = InitVIFUsb4ProductTabFields();
            TheVifTabControl.AddItem(
                                     new VIFTabItem(TabVifUSB4Product,
                                                    VIFTabItemId.VIFUsb4Product,
                                                    usb4ProductFields
                                                   )
                                    );
            Dictionary<VIFId, VIFField> productPowerFields = InitProductPowerTabFields();
            TheVifTabControl.AddItem(
                                     new VIFTabItem(TabProductPower,
                                                    VIFTabItemId.ProductPower,
                                                    productPowerFields
                                                    )
                                    );
            Dictionary<VIFId, VIFField> usbHostFields = InitUsbHostTabFields();
            TheVifTabControl.AddItem(
                                     new VIFTabItem(TabUsbHost,
                                                    VIFTabItemId.UsbHost,
                                                    usbHostFields
                                                   )
                                    );
            Dictionary<VIFId, VIFField> usbDeviceFields = InitUsbDeviceTabFields();
            TheVifTabControl.AddItem(
                                     new VIFTabItem(TabUsbDevice,
                                                    VIFTabItemId.UsbDevice,
                                                    usbDeviceFields
                                                   )
                                    );
            Dictionary<VIFId, VIFField> batteryCharging12Fields = InitBatteryCharging12TabFields();
            TheVifTabControl.AddItem(
                                     new VIFTabItem(TabBatteryCharging12,
                                                    VIFTabItemId.BatteryCharging12,
                                                    batteryCharging12Fields
                                                   )
                                    );
            // The PD Source tab later receives the Source PDO list as well. The id passed here is
            // the one GetTabItem uses to find it.
            Dictionary<VIFId, VIFField> pdSourceFields = InitPdSourceTabFields();
            TheVifTabControl.AddItem(
                                     new VIFTabItem(TabPdSource,
                                                    VIFTabItemId.PdSource,
                                                    pdSourceFields
                                                   )
                                    );
            // The PD Sink tab later receives the Sink PDO list, found again by
            // VIFTabItemId.PdSink.
            Dictionary<VIFId, VIFField> pdSinkFields = InitPdSinkTabFields();
            TheVifTabControl.AddItem(
                                     new VIFTabItem(TabPdSink,
                                                    VIFTabItemId.PdSink,
                                                    pdSinkFields
                                                   )
                                    );
            Dictionary<VIFId, VIFField> dualRoleFields = InitDualRoleTabFields();
            TheVifTabControl.AddItem(
                                     new VIFTabItem(TabDualRole,
                                                    VIFTabItemId.DualRole,
                                                    dualRoleFields
                                                   )
                                    );
            Dictionary<VIFId, VIFField> sopDiscoverIdFields = InitSopDiscoverIdTabFields();
            TheVifTabControl.AddItem(
                                     new VIFTabItem(TabSopDiscoverId,
                                                    VIFTabItemId.SopDiscoverId,
                                                    sopDiscoverIdFields
                                                   )
                                    );
            // The SOP Modes tab later receives the SOP SVID list.
            Dictionary<VIFId, VIFField> sopModesFields = InitSopModesTabFields();
            TheVifTabControl.AddItem(
                                     new VIFTabItem(TabSopModes,
                                                    VIFTabItemId.SopModes,
                                                    sopModesFields
                                                   )
                                    );
            Dictionary<VIFId, VIFField> amaFields = InitAmaTabFields();
            TheVifTabControl.AddItem(
                                     new VIFTabItem(TabAma,
                                                    VIFTabItemId.Ama,
                                                    amaFields
                                                   )
                                    );
            Dictionary<VIFId, VIFField> cableEMarkerFields = InitCableEMarkerTabFields();
            TheVifTabControl.AddItem(
                                     new VIFTabItem(TabCableEMarker,
                                                    VIFTabItemId.CableEMarker,
                                                    cableEMarkerFields
                                                   )
                                    );
            // The Cable Modes tab later receives the cable SVID list.
            Dictionary<VIFId, VIFField> cableModesFields = InitCableModesTabFields();
            TheVifTabControl.AddItem(
                                     new VIFTabItem(TabCableModes,
                                                    VIFTabItemId.CableModes,
                                                    cableModesFields
                                                   )
                                    );
            // Last tab added. Every AddItem call must come before the GetTabItem lookups that
            // follow.
            Dictionary<VIFId, VIFField> retimerFields = InitRetimerTabFields();
            TheVifTabControl.AddItem(
                                     new VIFTabItem(TabRetimer,
                                                    VIFTabItemId.Retimer,
                                                    retimerFields
                                                   )
                                    );
            // Control sets only get created for UI tabs with controls
            // that manage non-VIFField data.
            DataBundleControlSet usb4RouterSet = InitUsb4RouterControlSet();
            // Each control set is first registered with the component returned by
            // VIFDefs.GetCurrentComponent and then attached to its tab. GetTabItem finds the tab
            // added above by its id, so the matching AddItem call must stay earlier in this
            // method.
            VIFDefs.GetCurrentComponent().AddControlSet(usb4RouterSet);
            // Ties the router list to the same tab whose plain fields come from
            // InitVIFUsb4ProductTabFields.
            TheVifTabControl.GetTabItem(VIFTabItemId.VIFUsb4Product).AttachDataBundleControlSet(usb4RouterSet);

            // The source PDO list goes to the PD Source tab, beside the Num_Src_PDOs count field
            // registered in InitPdSourceTabFields.
            DataBundleControlSet sourcePdoSet = InitSourcePdoControlSet();
            VIFDefs.GetCurrentComponent().AddControlSet(sourcePdoSet);
            TheVifTabControl.GetTabItem(VIFTabItemId.PdSource).AttachDataBundleControlSet(sourcePdoSet);

            // The sink PDO list goes to the PD Sink tab, beside the Num_Snk_PDOs count field.
            DataBundleControlSet sinkPdoSet = InitSinkPdoControlSet();
            VIFDefs.GetCurrentComponent().AddControlSet(sinkPdoSet);
            TheVifTabControl.GetTabItem(VIFTabItemId.PdSink).AttachDataBundleControlSet(sinkPdoSet);

            // The SOP SVID list goes to the SOP Modes tab, beside the Num_SVIDs_Min_SOP and
            // Num_SVIDs_Max_SOP fields.
            DataBundleControlSet sopSvidSet = InitSopSvidControlSet();
            VIFDefs.GetCurrentComponent().AddControlSet(sopSvidSet);
            TheVifTabControl.GetTabItem(VIFTabItemId.SopModes).AttachDataBundleControlSet(sopSvidSet);

            // The cable SVID list goes to the Cable Modes tab, beside the Cable_Num_SVIDs_Min and
            // Cable_Num_SVIDs_Max fields.
            DataBundleControlSet cableSvidSet = InitCableSvidControlSet();
            VIFDefs.GetCurrentComponent().AddControlSet(cableSvidSet);
            TheVifTabControl.GetTabItem(VIFTabItemId.CableModes).AttachDataBundleControlSet(cableSvidSet);


            // Component level tabs should be initialized by now, start linking stuff together.
            VIFDefs.FinishFieldDefsInit();
            // Validation runs on the current component only after FinishFieldDefsInit. By then it
            // covers fields from every tab and all five control sets added above.
            VIFDefs.ValidateDataBundle(VIFDefs.GetCurrentComponent());
        }

        /// <summary>
        /// Fields for the VIF Product tab. Both are registered with conditional false, using active
        /// sets {0,1,2} and {0,1}. The dictionary starts empty and holds whatever the VIFDefs
        /// helpers record through vifLookup. The caller passes it straight to the tab item.
        /// </summary>
        private Dictionary<VIFId, VIFField> InitVIFProductTabFields()
        {
            var productFields = new Dictionary<VIFId, VIFField>();

            // Pulldown items are a SortedList keyed by long. Entries are therefore kept in key
            // order, and each label is paired with its numeric key (here 0, 1 and 2) rather than
            // with a position in the list.
            VIFDefs.AddFieldPulldown(vifLookup: productFields, id: VIFId.Certification_Type, conditional: false,
                active: new long[] {0, 1, 2}, fieldScope: BundleId.Component, control: ComboCertificationType,
                labelControl: LabelCertificationType,
                items: new SortedList<long, string>
                       {
                           {
                               0, "End Product"
                           },
                           {
                               1, "Reference Platform"
                           },
                           {
                               2, "Silicon"
                           }
                       });
            // Hex field for the product VID with minimumDigits 4, the same digit count used for
            // the other VID and PID fields in this file.
            VIFDefs.AddFieldHexDigits(vifLookup: productFields, id: VIFId.Product_VID, conditional: false,
                                      active: new long[] {0, 1}, fieldScope: BundleId.Component,
                                      control: EditProductVid,
                                      labelControl: LabelProductVid, minimumDigits: 4);

            return productFields;
        }

        /// <summary>
        /// Builds the list editor for USB4 routers with scope BundleId.USB4RouterList. It uses the
        /// XAML title, the list box and the add, edit, insert, delete and clear buttons. It takes a
        /// factory that makes a DlgUsb4Router from the argument the set supplies, plus MakeString
        /// for each list entry. The set is registered through VIFDefs.AddCollectionControl and then
        /// returned to InitializeFields.
        /// </summary>
        private DataBundleControlSet InitUsb4RouterControlSet()
        {
            // Local function passed as fncMakeString. Given a router bundle, it yields the text
            // shown in the list. For example, a router whose ID field renders as 2 gives 'Router
            // 2'.
            string MakeString(DataBundle dataBundle)
            {
                // Direct cast: if the bundle's USB4_Router_ID field is not a VIFFieldNumeric, this
                // throws InvalidCastException rather than yielding null.
                var routerId = (VIFFieldNumeric) dataBundle.Field(VIFId.USB4_Router_ID);
                // '--' is passed to GetStringRepresentation here, the same argument the PDO and
                // SVID descriptions below use for their numeric values.
                return string.Format("Router {0}", routerId.GetStringRepresentation("--"));
            }

            // Only this set passes conditional false; the PDO and SVID sets pass true.
            // _pdController is evaluated at this point, so the set is tied to whichever component
            // is current when it is built.
            var dataBundleControlSet = new DataBundleControlSet(scope: BundleId.USB4RouterList,
                                                                conditional: false,
                                                                theMainWindow: this,
                                                                tblblTitle: DocsUsb4RoutersTitle,
                                                                lstbxItems: DocsUsb4RoutersItems,
                                                                btnAdd: DocsUsb4RoutersAdd,
                                                                btnEdit: DocsUsb4RoutersEdit,
                                                                btnInsert: DocsUsb4RoutersInsert,
                                                                btnDelete: DocsUsb4RoutersDelete,
                                                                btnClear: DocsUsb4RoutersClear,
                                                                fncMakeDlg: (p) => new DlgUsb4Router(p),
                                                                fncMakeString: MakeString,
                                                                _pdController: VIFDefs.GetCurrentComponent(),
                                                                dialogSubject: @"USB4™ Router"
                                                               );
            // Registration with VIFDefs happens inside this builder. Adding the set to the
            // component and attaching it to the tab happen in InitializeFields. All five
            // control-set builders follow this same split.
            VIFDefs.AddCollectionControl(dataBundleControlSet);
            return dataBundleControlSet;
        }

        /// <summary>
        /// Fields for the VIF Component tab, all conditional. Most use active {0}; USB4_Supported
        /// and USB_PD_Support use {0,1}.
        /// </summary>
        private Dictionary<VIFId, VIFField> InitVIFComponentTabFields()
        {
            var componentFields = new Dictionary<VIFId, VIFField>();

            // Free-text field for the port label. Like every helper call here, it pairs an input
            // control with its label control.
            VIFDefs.AddFieldString(vifLookup: componentFields, id: VIFId.Port_Label, conditional: true,
                                   active: new long[] {0}, fieldScope: BundleId.Component, control: EditPortLabel,
                                   labelControl: LabelPortLabel);
            // Connector type choices are keyed 0 to 3. The keys are what the SortedList pairs with
            // the labels, so renumbering them changes which number belongs to each label.
            VIFDefs.AddFieldPulldown(vifLookup: componentFields, id: VIFId.Connector_Type, conditional: true,
                active: new long[] {0}, fieldScope: BundleId.Component, control: ComboConnectorType,
                labelControl: LabelConnectorType, items: new SortedList<long, string>
                                                         {
                                                             {
                                                                 0, "Type-A"
                                                             },
                                                             {
                                                                 1, "Type-B"
                                                             },
                                                             {
                                                                 2, "Type-C®"
                                                             },
                                                             {
                                                                 3, "Micro A/B"
                                                             }
                                                         });
            // Yes/No fields take no item list; the helper gets only the combo and its label.
            VIFDefs.AddFieldYesNo(vifLookup: componentFields, id: VIFId.Captive_Cable, conditional: true,
                                  active: new long[] {0}, fieldScope: BundleId.Component, control: ComboCaptiveCable,
                                  labelControl: LabelCaptiveCable);
            VIFDefs.AddFieldYesNo(vifLookup: componentFields, id: VIFId.USB4_Supported, conditional: true,
                                  active: new long[] {0, 1}, fieldScope: BundleId.Component, control: ComboUsb4Supported,
                                  labelControl: LabelUsb4Supported);
            // The USB4 router index accepts whole numbers 0 to 15 in steps of 1, which is 16
            // possible values, with no unit text.
            VIFDefs.AddFieldNumericEdit(vifLookup: componentFields, id: VIFId.USB4_Router_Index, conditional: true,
                                        active: new long[] {0}, fieldScope: BundleId.Component,
                                        control: EditUsb4RouterIndex, labelControl: LabelUsb4RouterIndex, minimum: 0,
                                        maximum: 15, stepSize: 1, units: "");
            VIFDefs.AddFieldYesNo(vifLookup: componentFields, id: VIFId.USB_PD_Support, conditional: true,
                                  active: new long[] {0, 1}, fieldScope: BundleId.Component, control: ComboUSBPDSupport,
                                  labelControl: LabelUSBPDSupport);
            // PD port types are keyed 0 to 5. 'DRP' here is key 4, while the Type-C state machine
            // list below uses its own numbering and puts 'DRP' at key 2.
            VIFDefs.AddFieldPulldown(vifLookup: componentFields, id: VIFId.PD_Port_Type, conditional: true,
                active: new long[] {0}, fieldScope: BundleId.Component, control: ComboPDPortType,
                labelControl: LabelPDPortType, items: new SortedList<long, string>
                                                      {
                                                          {
                                                              0, "Consumer Only"
                                                          },
                                                          {
                                                              1, "Consumer/Provider"
                                                          },
                                                          {
                                                              2, "Provider/Consumer"
                                                          },
                                                          {
                                                              3, "Provider Only"
                                                          },
                                                          {
                                                              4, "DRP"
                                                          },
                                                          {
                                                              5, "eMarker"
                                                          }
                                                      });
            // Three state-machine choices, keyed 0 SRC, 1 SNK and 2 DRP.
            VIFDefs.AddFieldPulldown(vifLookup: componentFields, id: VIFId.Type_C_State_Machine, conditional: true,
                active: new long[] {0},fieldScope: BundleId.Component, control: ComboTypeCStateMachine,
                labelControl: LabelTypeCStateMachine, items: new SortedList<long, string>
                                                              {
                                                                  {
                                                                      0, "SRC"
                                                                  },
                                                                  {
                                                                      1, "SNK"
                                                                  },
                                                                  {
                                                                      2, "DRP"
                                                                  }
                                                              });
            VIFDefs.AddFieldYesNo(vifLookup: componentFields, id: VIFId.Port_Battery_Powered, conditional: true,
                                  active: new long[] {0}, fieldScope: BundleId.Component,
                                  control: ComboPortBatteryPowered, labelControl: LabelPortBatteryPowered);
            // BC 1.2 support is keyed from 0 None to 3 Both. The separate Battery Charging 1.2 tab
            // holds the charging-port type.
            VIFDefs.AddFieldPulldown(vifLookup: componentFields, id: VIFId.BC_1_2_Support, conditional: true,
                                     active: new long[] {0}, fieldScope: BundleId.Component,
                                     control: ComboBC12Support, labelControl: LabelBC12Support,
                                     items: new SortedList<long, string>
                                            {
                                                {
                                                    0, "None"
                                                },
                                                {
                                                    1, "Portable Device"
                                                },
                                                {
                                                    2, "Charging Port"
                                                },
                                                {
                                                    3, "Both"
                                                }
                                            });
            return componentFields;
        }

        /// <summary>
        /// Fields for the General PD tab, all conditional. The spec revision and the five SOP
        /// capability and debug flags use active {0,1}; every later field in this method uses {0}.
        /// </summary>
        private Dictionary<VIFId, VIFField> InitGeneralPdTabFields()
        {
            var generalPdFields = new Dictionary<VIFId, VIFField>();

            // The revision keys are 1 and 2, not 0 and 1. So the number paired with 'Revision 2.0'
            // is 1 and the one paired with 'Revision 3.0' is 2.
            VIFDefs.AddFieldPulldown(vifLookup: generalPdFields, id: VIFId.PD_Specification_Revision,
                                     conditional: true, active: new long[] {0, 1}, fieldScope: BundleId.Component,
                                     control: ComboPdSpecificationRevision,
                                     labelControl: LabelPdSpecificationRevision, items: new SortedList<long, string>
                                                                                        {
                                                                                            {
                                                                                                1, "Revision 2.0"
                                                                                            },
                                                                                            {
                                                                                                2, "Revision 3.0"
                                                                                            }
                                                                                        });
            // The SOP, SOP_P and SOP_PP capability flags use the same yes/no helper and the same
            // active set as the revision above.
            VIFDefs.AddFieldYesNo(vifLookup: generalPdFields, id: VIFId.SOP_Capable, conditional: true,
                                  active: new long[] {0, 1}, fieldScope: BundleId.Component,
                                  control: ComboSopCapable, labelControl: LabelSopCapable);
            VIFDefs.AddFieldYesNo(vifLookup: generalPdFields, id: VIFId.SOP_P_Capable,
                                  conditional: true, active: new long[] {0, 1}, fieldScope: BundleId.Component,
                                  control: ComboSopPCapable, labelControl: LabelSopPCapable);
            VIFDefs.AddFieldYesNo(vifLookup: generalPdFields, id: VIFId.SOP_PP_Capable,
                                  conditional: true, active: new long[] {0, 1}, fieldScope: BundleId.Component,
                                  control: ComboSopPpCapable, labelControl: LabelSopPpCapable);
            // The debug-capability flags for SOP_P and SOP_PP follow the same pattern.
            VIFDefs.AddFieldYesNo(vifLookup: generalPdFields, id: VIFId.SOP_P_Debug_Capable,
                                  conditional: true, active: new long[] {0, 1}, fieldScope: BundleId.Component,
                                  control: ComboSopPDebugCapable, labelControl: LabelSopPDebugCapable);
            VIFDefs.AddFieldYesNo(vifLookup: generalPdFields, id: VIFId.SOP_PP_Debug_Capable,
                                  conditional: true, active: new long[] {0, 1}, fieldScope: BundleId.Component,
                                  control: ComboSopPpDebugCapable, labelControl: LabelSopPpDebugCapable);
            VIFDefs.AddFieldYesNo(vifLookup: generalPdFields, id: VIFId.Security_Msgs_Supported_SOP, conditional: true,
                                  active: new long[] {0}, fieldScope: BundleId.Component,
                                  control: ComboSecurityMsgsSupportedSop, labelControl: LabelSecurityMsgsSupportedSop);
            // Port-level manufacturer info support flag, followed by its VID and PID hex fields of
            // at least 4 digits each.
            VIFDefs.AddFieldYesNo(vifLookup: generalPdFields, id: VIFId.Manufacturer_Info_Supported_Port,
                                  conditional: true, active: new long[] {0}, fieldScope: BundleId.Component,
                                  control: ComboManufacturerInfoSupportedPort,
                                  labelControl: LabelManufacturerInfoSupportedPort);
            VIFDefs.AddFieldHexDigits(vifLookup: generalPdFields, id: VIFId.Manufacturer_Info_VID_Port,
                                      conditional: true, active: new long[] {0},
                                      fieldScope: BundleId.Component, control: EditManufacturerInfoVidPort,
                                      labelControl: LabelManufacturerInfoVidPort, minimumDigits: 4);
            VIFDefs.AddFieldHexDigits(vifLookup: generalPdFields, id: VIFId.Manufacturer_Info_PID_Port,
                                      conditional: true, active: new long[] {0},
                                      fieldScope: BundleId.Component, control: EditManufacturerInfoPidPort,
                                      labelControl: LabelManufacturerInfoPidPort, minimumDigits: 4);
            // The fixed battery count and the swappable slot count below each accept 0 to 4 in
            // steps of 1.
            VIFDefs.AddFieldNumericEdit(vifLookup: generalPdFields, id: VIFId.Num_Fixed_Batteries, conditional: true,
                                        active: new long[] {0}, fieldScope: BundleId.Component,
                                        control: EditNumFixedBatteries, labelControl: LabelNumFixedBatteries,
                                        minimum: 0, maximum: 4, stepSize: 1, units: "");
            VIFDefs.AddFieldNumericEdit(vifLookup: generalPdFields, id: VIFId.Num_Swappable_Battery_Slots,
                                        conditional: true, active: new long[] {0},
                                        fieldScope: BundleId.Component, control: EditNumSwappableBatterySlots,
                                        labelControl: LabelNumSwappableBatterySlots, minimum: 0,
                                        maximum: 4, stepSize: 1, units: "");
            VIFDefs.AddFieldYesNo(vifLookup: generalPdFields, id: VIFId.USB_Comms_Capable, conditional: true,
                                  active: new long[] {0}, fieldScope: BundleId.Component, control: ComboUSBCommsCapable,
                                  labelControl: LabelUSBCommsCapable);
            // The DR swap, power, VCONN swap, discovery, chunking and extended-message flags below
            // are all plain yes/no fields with active {0}, registered in display order.
            VIFDefs.AddFieldYesNo(vifLookup: generalPdFields, id: VIFId.DR_Swap_To_DFP_Supported, conditional: true,
                                  active: new long[] {0}, fieldScope: BundleId.Component,
                                  control: ComboDrSwapToDfpSupported, labelControl: LabelDrSwapToDfpSupported);
            VIFDefs.AddFieldYesNo(vifLookup: generalPdFields, id: VIFId.DR_Swap_To_UFP_Supported, conditional: true,
                                  active: new long[] {0}, fieldScope: BundleId.Component,
                                  control: ComboDrSwapToUfpSupported, labelControl: LabelDrSwapToUfpSupported);
            VIFDefs.AddFieldYesNo(vifLookup: generalPdFields, id: VIFId.Unconstrained_Power, conditional: true,
                                  active: new long[] {0}, fieldScope: BundleId.Component,
                                  control: ComboUnconstrainedPower, labelControl: LabelUnconstrainedPower);
            VIFDefs.AddFieldYesNo(vifLookup: generalPdFields, id: VIFId.VCONN_Swap_To_On_Supported, conditional: true,
                                  active: new long[] {0}, fieldScope: BundleId.Component,
                                  control: ComboVconnSwapToOnSupported, labelControl: LabelVconnSwapToOnSupported);
            VIFDefs.AddFieldYesNo(vifLookup: generalPdFields, id: VIFId.VCONN_Swap_To_Off_Supported, conditional: true,
                                  active: new long[] {0}, fieldScope: BundleId.Component,
                                  control: ComboVconnSwapToOffSupported, labelControl: LabelVconnSwapToOffSupported);
            VIFDefs.AddFieldYesNo(vifLookup: generalPdFields, id: VIFId.Responds_To_Discov_SOP_UFP, conditional: true,
                                  active: new long[] {0}, fieldScope: BundleId.Component,
                                  control: ComboRespondsToDiscovSopUfp, labelControl: LabelRespondsToDiscovSopUfp);
            VIFDefs.AddFieldYesNo(vifLookup: generalPdFields, id: VIFId.Responds_To_Discov_SOP_DFP, conditional: true,
                                  active: new long[] {0}, fieldScope: BundleId.Component,
                                  control: ComboRespondsToDiscovSopDfp, labelControl: LabelRespondsToDiscovSopDfp);
            VIFDefs.AddFieldYesNo(vifLookup: generalPdFields, id: VIFId.Attempts_Discov_SOP, conditional: true,
                                  active: new long[] {0}, fieldScope: BundleId.Component,
                                  control: ComboAttemptsDiscovSop, labelControl: LabelAttemptsDiscovSop);
            VIFDefs.AddFieldYesNo(vifLookup: generalPdFields, id: VIFId.Chunking_Implemented_SOP, conditional: true,
                                  active: new long[] {0}, fieldScope: BundleId.Component,
                                  control: ComboChunkingImplementedSop, labelControl: LabelChunkingImplementedSop);
            VIFDefs.AddFieldYesNo(vifLookup: generalPdFields, id: VIFId.Unchunked_Extended_Messages_Supported, conditional: true,
                                  active: new long[] {0}, fieldScope: BundleId.Component,
                                  control: ComboUnchunkedExtendedMessagesSupported, labelControl: LabelUnchunkedExtendedMessagesSupported);
            return generalPdFields;
        }

        /// <summary>
        /// Fields for the USB Type-C tab, all conditional with active {0}. Two pulldowns carry item
        /// lists, Rp value and power source, and every other field is yes/no.
        /// </summary>
        private Dictionary<VIFId, VIFField> InitUsbTypeCTabFields()
        {
            Dictionary<VIFId, VIFField> usbTypeCFields = new Dictionary<VIFId, VIFField>();

            VIFDefs.AddFieldYesNo(vifLookup: usbTypeCFields, id: VIFId.Type_C_Implements_Try_SRC, conditional: true,
                                  active: new long[] {0}, fieldScope: BundleId.Component,
                                  control: ComboTypeCImplementsTrySrc, labelControl: LabelTypeCImplementsTrySrc);
            VIFDefs.AddFieldYesNo(vifLookup: usbTypeCFields, id: VIFId.Type_C_Implements_Try_SNK, conditional: true,
                                  active: new long[] {0}, fieldScope: BundleId.Component,
                                  control: ComboTypeCImplementsTrySnk, labelControl: LabelTypeCImplementsTrySnk);
            // Rp value keys are 0 Default, 1 1.5A and 2 3A.
            VIFDefs.AddFieldPulldown(vifLookup: usbTypeCFields, id: VIFId.RP_Value, conditional: true,
                                     active: new long[] {0}, fieldScope: BundleId.Component,
                                     control: ComboRpValue, labelControl: LabelRpValue,
                                     items: new SortedList<long, string>
                                     {
                                         {
                                             0, "Default"
                                         },
                                         {
                                             1, "1.5A"
                                         },
                                         {
                                             2, "3A"
                                         }
                                     });
            // Two separate flags for VCONN-powered accessories: whether the port supports one, and
            // whether it is one.
            VIFDefs.AddFieldYesNo(vifLookup: usbTypeCFields, id: VIFId.Type_C_Supports_VCONN_Powered_Accessory,
                                  conditional: true, active: new long[] {0}, fieldScope: BundleId.Component,
                                  control: ComboTypeCSupportsVconnPoweredAccessory,
                                  labelControl: LabelTypeCSupportsVconnPoweredAccessory);
            VIFDefs.AddFieldYesNo(vifLookup: usbTypeCFields, id: VIFId.Type_C_Is_VCONN_Powered_Accessory,
                                  conditional: true, active: new long[] {0}, fieldScope: BundleId.Component,
                                  control: ComboTypeCIsVconnPoweredAccessory,
                                  labelControl: LabelTypeCIsVconnPoweredAccessory);
            VIFDefs.AddFieldYesNo(vifLookup: usbTypeCFields, id: VIFId.Type_C_Is_Debug_Target_SRC, conditional: true,
                                  active: new long[] {0}, fieldScope: BundleId.Component,
                                  control: ComboTypeCIsDebugTargetSrc, labelControl: LabelTypeCIsDebugTargetSrc);
            VIFDefs.AddFieldYesNo(vifLookup: usbTypeCFields, id: VIFId.Type_C_Is_Debug_Target_SNK, conditional: true,
                                  active: new long[] {0}, fieldScope: BundleId.Component,
                                  control: ComboTypeCIsDebugTargetSnk, labelControl: LabelTypeCIsDebugTargetSnk);
            VIFDefs.AddFieldYesNo(vifLookup: usbTypeCFields, id: VIFId.Type_C_Can_Act_As_Host, conditional: true,
                                  active: new long[] {0}, fieldScope: BundleId.Component,
                                  control: ComboTypeCCanActAsHost, labelControl: LabelTypeCCanActAsHost);
            VIFDefs.AddFieldYesNo(vifLookup: usbTypeCFields, id: VIFId.Type_C_Can_Act_As_Device, conditional: true,
                                  active: new long[] {0}, fieldScope: BundleId.Component,
                                  control: ComboTypeCCanActAsDevice, labelControl: LabelTypeCCanActAsDevice);
            VIFDefs.AddFieldYesNo(vifLookup: usbTypeCFields, id: VIFId.Type_C_Is_Alt_Mode_Controller, conditional: true,
                                  active: new long[] {0}, fieldScope: BundleId.Component,
                                  control: ComboTypeCIsAltModeController, labelControl: LabelTypeCIsAltModeController);
            VIFDefs.AddFieldYesNo(vifLookup: usbTypeCFields, id: VIFId.Type_C_Is_Alt_Mode_Adapter, conditional: true,
                                  active: new long[] {0}, fieldScope: BundleId.Component,
                                  control: ComboTypeCIsAltModeAdapter, labelControl: LabelTypeCIsAltModeAdapter);
            // Power source choices are keyed 0 to 2, with key 2 labelled 'Both'.
            VIFDefs.AddFieldPulldown(vifLookup: usbTypeCFields, id: VIFId.Type_C_Power_Source, conditional: true,
                                     active: new long[] {0}, fieldScope: BundleId.Component,
                                     control: ComboTypeCPowerSource, labelControl: LabelTypeCPowerSource,
                                     items: new SortedList<long, string>
                                            {
                                                {
                                                    0, "Externally Powered"},
                                                {
                                                    1, "UFP-powered"},
                                                {
                                                    2, "Both"}
                                            });
            VIFDefs.AddFieldYesNo(vifLookup: usbTypeCFields, id: VIFId.Type_C_Port_On_Hub, conditional: true,
                                  active: new long[] {0}, fieldScope: BundleId.Component,
                                  control: ComboTypeCPortOnHub, labelControl: LabelTypeCPortOnHub);
            VIFDefs.AddFieldYesNo(vifLookup: usbTypeCFields, id: VIFId.Type_C_Supports_Audio_Accessory,
                                  conditional: true, active: new long[] {0}, fieldScope: BundleId.Component,
                                  control: ComboTypeCSupportsAudioAccessory,
                                  labelControl: LabelTypeCSupportsAudioAccessory);
            VIFDefs.AddFieldYesNo(vifLookup: usbTypeCFields, id: VIFId.Type_C_Sources_VCONN, conditional: true,
                                  active: new long[] {0}, fieldScope: BundleId.Component,
                                  control: ComboTypeCSourcesVconn, labelControl: LabelTypeCSourcesVconn);
            return usbTypeCFields;
        }
        
        /// <summary>
        /// Fields for the USB4 tab, all conditional with active {0}.
        /// </summary>
        private Dictionary<VIFId, VIFField> InitUsb4TabFields()
        {
            Dictionary<VIFId, VIFField> usb4Fields = new Dictionary<VIFId, VIFField>();

            // The lane 0 adapter number accepts 1 to 62, so 0 is outside its range. The router
            // index on the component tab, by contrast, starts at 0.
            VIFDefs.AddFieldNumericEdit(vifLookup: usb4Fields, id: VIFId.USB4_Lane_0_Adapter, conditional: true,
                                        active: new long[] {0}, fieldScope: BundleId.Component,
                                        control: EditUsb4Lane0Adapter, labelControl: LabelUsb4Lane0Adapter, minimum: 1,
                                        maximum: 62, stepSize: 1, units: "");
            // Max speed is keyed 0 for Gen 2 (20Gb) and 1 for Gen 3 (40Gb).
            VIFDefs.AddFieldPulldown(vifLookup: usb4Fields, id: VIFId.USB4_Max_Speed,
                                     conditional: true, active: new long[] {0}, fieldScope: BundleId.Component,
                                     control: ComboUsb4MaxSpeed, labelControl: LabelUsb4MaxSpeed,
                                     items: new SortedList<long, string>
                                            {
                                                {
                                                    0, "Gen 2 (20Gb)"
                                                },
                                                {
                                                    1, "Gen 3 (40Gb)"
                                                }
                                            });
            VIFDefs.AddFieldYesNo(vifLookup: usb4Fields, id: VIFId.USB4_DFP_Supported, conditional: true,
                                  active: new long[] {0}, fieldScope: BundleId.Component,
                                  control: ComboUsb4DfpSupported, labelControl: LabelUsb4DfpSupported);
            VIFDefs.AddFieldYesNo(vifLookup: usb4Fields, id: VIFId.USB4_UFP_Supported, conditional: true,
                                  active: new long[] {0}, fieldScope: BundleId.Component,
                                  control: ComboUsb4UfpSupported, labelControl: LabelUsb4UfpSupported);
            // The tunneling and compatibility flags below are independent yes/no fields, each with
            // its own combo and label.
            VIFDefs.AddFieldYesNo(vifLookup: usb4Fields, id: VIFId.USB4_USB3_Tunneling_Supported, conditional: true,
                                  active: new long[] {0}, fieldScope: BundleId.Component,
                                  control: ComboUsb4Usb3TunnelingSupported,
                                  labelControl: LabelUsb4Usb3TunnelingSupported);
            VIFDefs.AddFieldYesNo(vifLookup: usb4Fields, id: VIFId.USB4_DP_Tunneling_Supported, conditional: true,
                                  active: new long[] {0}, fieldScope: BundleId.Component,
                                  control: ComboUsb4DpTunnelingSupported, labelControl: LabelUsb4DpTunnelingSupported);
            VIFDefs.AddFieldYesNo(vifLookup: usb4Fields, id: VIFId.USB4_PCIe_Tunneling_Supported, conditional: true,
                                  active: new long[] {0}, fieldScope: BundleId.Component,
                                  control: ComboUsb4PcieTunnelingSupported,
                                  labelControl: LabelUsb4PcieTunnelingSupported);
            VIFDefs.AddFieldYesNo(vifLookup: usb4Fields,
                                  id: VIFId.USB4_TBT3_Compatibility_Supported, conditional: true, active: new long[] {0},
                                  fieldScope: BundleId.Component,
                                  control: ComboUsb4Tbt3CompatibilitySupported,
                                  labelControl: LabelUsb4Tbt3CompatibilitySupported);
            VIFDefs.AddFieldYesNo(vifLookup: usb4Fields, id: VIFId.USB4_CL1_State_Supported, conditional: true,
                                  active: new long[] {0}, fieldScope: BundleId.Component,
                                  control: ComboUsb4Cl1StateSupported, labelControl: LabelUsb4Cl1StateSupported);
            VIFDefs.AddFieldYesNo(vifLookup: usb4Fields, id: VIFId.USB4_CL2_State_Supported, conditional: true,
                                  active: new long[] {0}, fieldScope: BundleId.Component,
                                  control: ComboUsb4Cl2StateSupported, labelControl: LabelUsb4Cl2StateSupported);
            // The retimer count accepts 0, 1 or 2.
            VIFDefs.AddFieldNumericEdit(vifLookup: usb4Fields, id: VIFId.USB4_Num_Retimers, conditional: true,
                                        active: new long[] {0}, fieldScope: BundleId.Component,
                                        control: EditUsb4NumRetimers, labelControl: LabelUsb4NumRetimers, minimum: 0,
                                        maximum: 2, stepSize: 1, units: "");
            // DP bit-rate keys run 0 to 3 in the order RBR, HBR, HBR2, HBR3.
            VIFDefs.AddFieldPulldown(vifLookup: usb4Fields, id: VIFId.USB4_DP_Bit_Rate,
                                     conditional: true, active: new long[] {0}, fieldScope: BundleId.Component,
                                     control: ComboUsb4DpBitRate, labelControl: LabelUsb4DpBitRate,
                                     items: new SortedList<long, string>
                                            {
                                                {
                                                    0, "RBR"
                                                },
                                                {
                                                    1, "HBR"
                                                },
                                                {
                                                    2, "HBR2"
                                                },
                                                {
                                                    3, "HBR3"
                                                }
                                            });
            // The lane-count keys are 1, 2 and 4, with no 3, so each key equals the number of
            // lanes in its label.
            VIFDefs.AddFieldPulldown(vifLookup: usb4Fields, id: VIFId.USB4_Num_DP_Lanes,
                                     conditional: true, active: new long[] {0}, fieldScope: BundleId.Component,
                                     control: ComboUsb4NumDpLanes, labelControl: LabelUsb4NumDpLanes,
                                     items: new SortedList<long, string>
                                            {
                                                {
                                                    1, "1 Lane"
                                                },
                                                {
                                                    2, "2 Lane"
                                                },
                                                {
                                                    4, "4 Lanes"
                                                }
                                            });
            
            return usb4Fields;
        }

        /// <summary>
        /// Fields for the VIF USB4 Product tab. Every field here passes conditional false with
        /// active {0}, like the VIF Product tab and unlike the component tabs. The USB4 router list
        /// is attached to this same tab in InitializeFields.
        /// </summary>
        private Dictionary<VIFId, VIFField> InitVIFUsb4ProductTabFields()
        {
            Dictionary<VIFId, VIFField> usb4ProductFields = new Dictionary<VIFId, VIFField>();
            
            VIFDefs.AddFieldYesNo(vifLookup: usb4ProductFields, id: VIFId.USB4_Dock, conditional: false,
                                  active: new long[] {0}, fieldScope: BundleId.Component, control: ComboUsb4Dock,
                                  labelControl: LabelUsb4Dock);
            // The internal host controller count accepts 0 to 4; the PCIe downstream bridge count
            // below accepts 0 to 63.
            VIFDefs.AddFieldNumericEdit(vifLookup: usb4ProductFields, id: VIFId.USB4_Num_Internal_Host_Controllers,
                                  conditional: false, active: new long[] {0}, fieldScope: BundleId.Component,
                                  control: EditUsb4NumInternalHostControllers,
                                  labelControl: LabelUsb4NumInternalHostControllers, minimum: 0, maximum: 4, stepSize: 1, units: "");
            VIFDefs.AddFieldNumericEdit(vifLookup: usb4ProductFields, id: VIFId.USB4_Num_PCIe_DN_Bridges,
                                  conditional: false, active: new long[] {0}, fieldScope: BundleId.Component,
                                  control: EditUsb4NumPcieDnBridges, labelControl: LabelUsb4NumPcieDnBridges, minimum: 0, maximum: 63, stepSize: 1, units: "");
            
            // The remaining yes/no fields are device-class support flags registered in display
            // order: audio, HID, printer, mass storage, video, comms networking, media transfer
            // protocol, smart card, still image capture and monitor.
            VIFDefs.AddFieldYesNo(vifLookup: usb4ProductFields, id: VIFId.USB4_Audio_Supported, conditional: false,
                                  active: new long[] {0}, fieldScope: BundleId.Component,
                                  control: ComboUsb4AudioSupported, labelControl: LabelUsb4AudioSupported);
            VIFDefs.AddFieldYesNo(vifLookup: usb4ProductFields, id: VIFId.USB4_HID_Supported, conditional: false,
                                  active: new long[] {0}, fieldScope: BundleId.Component,
                                  control: ComboUsb4HidSupported, labelControl: LabelUsb4HidSupported);
            
            VIFDefs.AddFieldYesNo(vifLookup: usb4ProductFields, id: VIFId.USB4_Printer_Supported, conditional: false,
                                  active: new long[] {0}, fieldScope: BundleId.Component,
                                  control: ComboUsb4PrinterSupported, labelControl: LabelUsb4PrinterSupported);
            VIFDefs.AddFieldYesNo(vifLookup: usb4ProductFields, id: VIFId.USB4_Mass_Storage_Supported, conditional: false,
                                  active: new long[] {0}, fieldScope: BundleId.Component,
                                  control: ComboUsb4MassStorageSupported, labelControl: LabelUsb4MassStorageSupported);
            VIFDefs.AddFieldYesNo(vifLookup: usb4ProductFields, id: VIFId.USB4_Video_Supported, conditional: false,
                                  active: new long[] {0}, fieldScope: BundleId.Component,
                                  control: ComboUsb4VideoSupported, labelControl: LabelUsb4VideoSupported);
            VIFDefs.AddFieldYesNo(vifLookup: usb4ProductFields, id: VIFId.USB4_Comms_Networking_Supported, conditional: false,
                                  active: new long[] {0}, fieldScope: BundleId.Component,
                                  control: ComboUsb4CommsNetworkingSupported, labelControl: LabelUsb4CommsNetworkingSupported);
            VIFDefs.AddFieldYesNo(vifLookup: usb4ProductFields, id: VIFId.USB4_Media_Transfer_Protocol_Supported, conditional: false,
                                  active: new long[] {0}, fieldScope: BundleId.Component,
                                  control: ComboUsb4MediaTransferProtocolSupported,
                                  labelControl: LabelUsb4MediaTransferProtocolSupported);
            VIFDefs.AddFieldYesNo(vifLookup: usb4ProductFields, id: VIFId.USB4_Smart_Card_Supported, conditional: false,
                                  active: new long[] {0}, fieldScope: BundleId.Component,
                                  control: ComboUsb4SmartCardSupported, labelControl: LabelUsb4SmartCardSupported);
            VIFDefs.AddFieldYesNo(vifLookup: usb4ProductFields, id: VIFId.USB4_Still_Image_Capture_Supported, conditional: false,
                                  active: new long[] {0}, fieldScope: BundleId.Component,
                                  control: ComboUsb4StillImageCaptureSupported, labelControl: LabelUsb4StillImageCaptureSupported);
            VIFDefs.AddFieldYesNo(vifLookup: usb4ProductFields, id: VIFId.USB4_Monitor_Device_Supported, conditional: false,
                                  active: new long[] {0}, fieldScope: BundleId.Component,
                                  control: ComboUsb4MonitorDeviceSupported, labelControl: LabelUsb4MonitorDeviceSupported);
            return usb4ProductFields;
        }
        
        /// <summary>
        /// Fields for the Product Power tab, all conditional with active {0}.
        /// </summary>
        private Dictionary<VIFId, VIFField> InitProductPowerTabFields()
        {
            Dictionary<VIFId, VIFField> productPowerFields = new Dictionary<VIFId, VIFField>();

            // Total source power in mW accepts 0 to 1000000. With units 'mW', the upper bound is
            // 1000 W.
            VIFDefs.AddFieldNumericEdit(vifLookup: productPowerFields, id: VIFId.Product_Total_Source_Power_mW,
                                        conditional: true, active: new long[] {0}, fieldScope: BundleId.Component,
                                        control: EditProductTotalSourcePowerMw,
                                        labelControl: LabelProductTotalSourcePowerMw,
                                        minimum: 0, maximum: 1000000, stepSize: 1, units: "mW");
            // Source power type is keyed 0 Assured and 1 Shared.
            VIFDefs.AddFieldPulldown(vifLookup: productPowerFields, id: VIFId.Port_Source_Power_Type,
                                     conditional: true, active: new long[] {0}, fieldScope: BundleId.Component,
                                     control: ComboPortSourcePowerType, labelControl: LabelPortSourcePowerType,
                                     items: new SortedList<long, string>
                                            {
                                                {
                                                    0, "Assured"
                                                },
                                                {
                                                    1, "Shared"
                                                }
                                            });
            // The gang name is free text. Its max-power field below takes the same 0 to 1000000 mW
            // range as the total.
            VIFDefs.AddFieldString(vifLookup: productPowerFields, id: VIFId.Port_Source_Power_Gang,
                                   conditional: true, active: new long[] {0}, fieldScope: BundleId.Component,
                                   control: EditPortSourcePowerGang, labelControl: LabelPortSourcePowerGang);
            VIFDefs.AddFieldNumericEdit(vifLookup: productPowerFields, id: VIFId.Port_Source_Power_Gang_Max_Power,
                                        conditional: true, active: new long[] {0}, fieldScope: BundleId.Component,
                                        control: EditPortSourcePowerGangMaxPower,
                                        labelControl: LabelPortSourcePowerGangMaxPower,
                                        minimum: 0, maximum: 1000000, stepSize: 1, units: "mW");
            return productPowerFields;
        }

        /// <summary>
        /// Fields for the USB Host tab, all conditional with active {0}.
        /// </summary>
        private Dictionary<VIFId, VIFField> InitUsbHostTabFields()
        {
            Dictionary<VIFId, VIFField> usbHostFields = new Dictionary<VIFId, VIFField>();

            VIFDefs.AddFieldYesNo(vifLookup: usbHostFields, id: VIFId.Host_Supports_USB_Data, conditional: true,
                                  active: new long[] {0}, fieldScope: BundleId.Component,
                                  control: ComboHostSupportsUsbData, labelControl: LabelHostSupportsUsbData);
            // Host speed keys run 0 to 4, and this list is identical to the Device_Speed list in
            // InitUsbDeviceTabFields.
            VIFDefs.AddFieldPulldown(vifLookup: usbHostFields, id: VIFId.Host_Speed, conditional: true,
                                     active: new long[] {0}, fieldScope: BundleId.Component,
                                     control: ComboHostSpeed, labelControl: LabelHostSpeed,
                                     items: new SortedList<long, string>
                                            {
                                                {
                                                    0, "USB 2"
                                                },
                                                {
                                                    1, "USB 3.2 Gen 1x1"
                                                },
                                                {
                                                    2, "USB 3.2 Gen 2x1"
                                                },
                                                {
                                                    3, "USB 3.2 Gen 1x2"
                                                },
                                                {
                                                    4, "USB 3.2 Gen 2x2"
                                                }
                                            });
            VIFDefs.AddFieldYesNo(vifLookup: usbHostFields, id: VIFId.Host_Contains_Captive_Retimer,
                                  conditional: true, active: new long[] {0}, fieldScope: BundleId.Component,
                                  control: ComboHostContainsCaptiveRetimer,
                                  labelControl: LabelHostContainsCaptiveRetimer);
            VIFDefs.AddFieldYesNo(vifLookup: usbHostFields, id: VIFId.Host_Truncates_DP_For_tDHPResponse,
                                  conditional: true, active: new long[] {0}, fieldScope: BundleId.Component,
                                  control: ComboHostTruncatesDpForTdhpResponse,
                                  labelControl: LabelHostTruncatesDpForTdhpResponse);
            // Link turnaround limits are in ns: Gen1x1 accepts 400 to 1500 and Gen2x1 accepts 700
            // to 1500. The device tab repeats the same limits.
            VIFDefs.AddFieldNumericEdit(vifLookup: usbHostFields, id: VIFId.Host_Gen1x1_tLinkTurnaround,
                                        conditional: true, active: new long[] {0}, fieldScope: BundleId.Component,
                                        control: EditHostGen1x1TlinkTurnaround,
                                        labelControl: LabelHostGen1x1TlinkTurnaround,
                                        minimum: 400, maximum: 1500, stepSize: 1, units: "ns");
            VIFDefs.AddFieldNumericEdit(vifLookup: usbHostFields, id: VIFId.Host_Gen2x1_tLinkTurnaround,
                                        conditional: true, active: new long[] {0}, fieldScope: BundleId.Component,
                                        control: EditHostGen2x1TlinkTurnaround,
                                        labelControl: LabelHostGen2x1TlinkTurnaround,
                                        minimum: 700, maximum: 1500, stepSize: 1, units: "ns");
            VIFDefs.AddFieldYesNo(vifLookup: usbHostFields, id: VIFId.Host_Is_Embedded, conditional: true,
                                  active: new long[] {0}, fieldScope: BundleId.Component,
                                  control: ComboHostIsEmbedded, labelControl: LabelHostIsEmbedded);
            VIFDefs.AddFieldYesNo(vifLookup: usbHostFields, id: VIFId.Host_Suspend_Supported, conditional: true,
                                  active: new long[] {0}, fieldScope: BundleId.Component,
                                  control: ComboHostSuspendSupported, labelControl: LabelHostSuspendSupported);
            VIFDefs.AddFieldYesNo(vifLookup: usbHostFields, id: VIFId.Is_DFP_On_Hub, conditional: true,
                                  active: new long[] {0}, fieldScope: BundleId.Component,
                                  control: ComboIsDfpOnHub, labelControl: LabelIsDfpOnHub);
            // The hub port number accepts 1 to 255, so 0 is outside its range.
            VIFDefs.AddFieldNumericEdit(vifLookup: usbHostFields, id: VIFId.Hub_Port_Number, conditional: true,
                                        active: new long[] {0}, fieldScope: BundleId.Component,
                                        control: EditHubPortNumber, labelControl: LabelHubPortNumber, minimum: 1,
                                        maximum: 255, stepSize: 1, units: "");
            return usbHostFields;
        }

        /// <summary>
        /// Fields for the USB Device tab. It has the same data, speed, captive retimer, DP
        /// truncation and turnaround fields as the host tab, with device ids and controls. It has
        /// none of the host tab's embedded, suspend or hub fields.
        /// </summary>
        private Dictionary<VIFId, VIFField> InitUsbDeviceTabFields()
        {
            Dictionary<VIFId, VIFField> usbDeviceFields = new Dictionary<VIFId, VIFField>();

            VIFDefs.AddFieldYesNo(vifLookup: usbDeviceFields, id: VIFId.Device_Supports_USB_Data, conditional: true,
                                  active: new long[] {0}, fieldScope: BundleId.Component,
                                  control: ComboDeviceSupportsUsbData, labelControl: LabelDeviceSupportsUsbData);
            // Same five speed keys and labels as Host_Speed.
            VIFDefs.AddFieldPulldown(vifLookup: usbDeviceFields, id: VIFId.Device_Speed, conditional: true,
                                     active: new long[] {0}, fieldScope: BundleId.Component,
                                     control: ComboDeviceSpeed, labelControl: LabelDeviceSpeed,
                                     items: new SortedList<long, string>
                                            {
                                                {
                                                    0, "USB 2"
                                                },
                                                {
                                                    1, "USB 3.2 Gen 1x1"
                                                },
                                                {
                                                    2, "USB 3.2 Gen 2x1"
                                                },
                                                {
                                                    3, "USB 3.2 Gen 1x2"
                                                },
                                                {
                                                    4, "USB 3.2 Gen 2x2"
                                                }
                                            });
            VIFDefs.AddFieldYesNo(vifLookup: usbDeviceFields, id: VIFId.Device_Contains_Captive_Retimer,
                                  conditional: true, active: new long[] {0}, fieldScope: BundleId.Component,
                                  control: ComboDeviceContainsCaptiveRetimer,
                                  labelControl: LabelDeviceContainsCaptiveRetimer);
            VIFDefs.AddFieldYesNo(vifLookup: usbDeviceFields, id: VIFId.Device_Truncates_DP_For_tDHPResponse,
                                  conditional: true, active: new long[] {0}, fieldScope: BundleId.Component,
                                  control: ComboDeviceTruncatesDpForTdhpResponse,
                                  labelControl: LabelDeviceTruncatesDpForTdhpResponse);
            VIFDefs.AddFieldNumericEdit(vifLookup: usbDeviceFields, id: VIFId.Device_Gen1x1_tLinkTurnaround,
                                        conditional: true, active: new long[] {0}, fieldScope: BundleId.Component,
                                        control: EditDeviceGen1x1TlinkTurnaround,
                                        labelControl: LabelDeviceGen1x1TlinkTurnaround, minimum: 400,
                                        maximum: 1500, stepSize: 1, units: "ns");
            VIFDefs.AddFieldNumericEdit(vifLookup: usbDeviceFields, id: VIFId.Device_Gen2x1_tLinkTurnaround,
                                        conditional: true, active: new long[] {0}, fieldScope: BundleId.Component,
                                        control: EditDeviceGen2x1TlinkTurnaround,
                                        labelControl: LabelDeviceGen2x1TlinkTurnaround, minimum: 700,
                                        maximum: 1500, stepSize: 1, units: "ns");
            return usbDeviceFields;
        }

        /// <summary>
        /// The Battery Charging 1.2 tab has a single field, the charging port type, keyed 0 DCP, 1
        /// CDP and 2 Both.
        /// </summary>
        private Dictionary<VIFId, VIFField> InitBatteryCharging12TabFields()
        {
            Dictionary<VIFId, VIFField> batteryCharging12Fields = new Dictionary<VIFId, VIFField>();

            VIFDefs.AddFieldPulldown(vifLookup: batteryCharging12Fields, id: VIFId.BC_1_2_Charging_Port_Type,
                                     conditional: true, active: new long[] {0}, fieldScope: BundleId.Component,
                                     control: ComboBc12ChargingPortType,
                                     labelControl: LabelBc12ChargingPortType, items: new SortedList<long, string>
                                                                                     {
                                                                                         {
                                                                                             0, "DCP"
                                                                                         },
                                                                                         {
                                                                                             1, "CDP"
                                                                                         },
                                                                                         {
                                                                                             2, "Both"
                                                                                         }
                                                                                     });
            return batteryCharging12Fields;
        }

        /// <summary>
        /// Fields for the PD Source tab, all conditional with active {0}. The Source PDO list is
        /// attached to this tab in InitializeFields.
        /// </summary>
        private Dictionary<VIFId, VIFField> InitPdSourceTabFields()
        {
            Dictionary<VIFId, VIFField> pdSourceFields = new Dictionary<VIFId, VIFField>();

            // Power as source accepts 500 to 100000 mW, which is 0.5 W to 100 W. The sink
            // counterpart starts at 0 instead.
            VIFDefs.AddFieldNumericEdit(vifLookup: pdSourceFields, id: VIFId.PD_Power_As_Source, conditional: true,
                                        active: new long[] {0}, fieldScope: BundleId.Component,
                                        control: EditPdPowerAsSource, labelControl: LabelPdPowerAsSource,
                                        minimum: 500, maximum: 100000, stepSize: 1, units: "mW");
            VIFDefs.AddFieldYesNo(vifLookup: pdSourceFields, id: VIFId.USB_Suspend_May_Be_Cleared, conditional: true,
                                  active: new long[] {0}, fieldScope: BundleId.Component,
                                  control: ComboUsbSuspendMayBeCleared, labelControl: LabelUsbSuspendMayBeCleared);
            VIFDefs.AddFieldYesNo(vifLookup: pdSourceFields, id: VIFId.Sends_Pings, conditional: true,
                                  active: new long[] {0}, fieldScope: BundleId.Component,
                                  control: ComboSendsPings, labelControl: LabelSendsPings);
            // Fast-role-swap current keys run 0 to 3, with 0 labelled 'FR_Swap not supported'. The
            // PD Sink tab uses the same four labels for its own FR swap field.
            VIFDefs.AddFieldPulldown(vifLookup: pdSourceFields, id: VIFId.FR_Swap_Type_C_Current_Capability_As_Initial_Sink,
                                     conditional: true, active: new long[] {0}, fieldScope: BundleId.Component,
                                     control: ComboFrSwapTypeCCurrentCapabilityAsInitialSink,
                                     labelControl: LabelFrSwapTypeCCurrentCapabilityAsInitialSink,
                                     items: new SortedList<long, string>
                                            {
                                                {
                                                    0, "FR_Swap not supported"
                                                },
                                                {
                                                    1, "Default USB Power"
                                                },
                                                {
                                                    2, "1.5A @ 5V"
                                                },
                                                {
                                                    3, "3A @ 5V"
                                                }
                                            });
            VIFDefs.AddFieldYesNo(vifLookup: pdSourceFields, id: VIFId.Master_Port, conditional: true,
                                  active: new long[] {0}, fieldScope: BundleId.Component,
                                  control: ComboMasterPort, labelControl: LabelMasterPort);
            VIFDefs.AddFieldYesNo(vifLookup: pdSourceFields, id: VIFId.PD_OC_Protection, conditional: true,
                                  active: new long[] {0}, fieldScope: BundleId.Component,
                                  control: ComboPdOcProtection, labelControl: LabelPdOcProtection);
            // The OCP method is keyed 0 Over-Current Response, 1 Under-Voltage Response and 2
            // Both.
            VIFDefs.AddFieldPulldown(vifLookup: pdSourceFields, id: VIFId.PD_OCP_Method,
                                     conditional: true, active: new long[] {0}, fieldScope: BundleId.Component,
                                     control: ComboPdOcpMethod, labelControl: LabelPdOcpMethod,
                                     items: new SortedList<long, string>
                                            {
                                                {
                                                    0, "Over-Current Response"
                                                },
                                                {
                                                    1, "Under-Voltage Response"
                                                },
                                                {
                                                    2, "Both"
                                                }
                                            });
            // The number of source PDOs accepts 1 to 7.
            VIFDefs.AddFieldNumericEdit(vifLookup: pdSourceFields, id: VIFId.Num_Src_PDOs, conditional: true,
                                        active: new long[] {0}, fieldScope: BundleId.Component,
                                        control: EditNumSrcPdos, labelControl: LabelNumSrcPdos, minimum: 1,
                                        maximum: 7, stepSize: 1, units: "");
            return pdSourceFields;
        }

        /// <summary>
        /// Builds the list editor for source PDOs with scope BundleId.SrcPdoList, a DlgPdoSource
        /// factory and MakeString for each list entry. Like the other builders, it registers the
        /// set with VIFDefs.AddCollectionControl. It then returns it for InitializeFields to add to
        /// the current component and attach to the PD Source tab.
        /// </summary>
        private DataBundleControlSet InitSourcePdoControlSet()
        {
            // Describes one source PDO bundle as 'Source PDO <BundleNumber>: <type> Supply',
            // followed by detail that depends on the supply type. For example, with supply type
            // numeric value 1 the text lists max power, min voltage and max voltage, each followed
            // by the field's Units text.
            string MakeString(DataBundle dataBundle)
            {
                // All seven fields are fetched and cast up front, whatever the supply type. A
                // field of another class therefore throws InvalidCastException here, even if the
                // switch would not use it.
                var pdoType = (VIFFieldCombo) dataBundle.Field(VIFId.Src_PDO_Supply_Type);
                // Peak current is a combo, so it is printed without a Units suffix, while each
                // edit field below appends its Units.
                var peakCurrent = (VIFFieldCombo) dataBundle.Field(VIFId.Src_PDO_Peak_Current);
                var voltage = (VIFFieldEdit) dataBundle.Field(VIFId.Src_PDO_Voltage);
                var maxCurrent = (VIFFieldEdit) dataBundle.Field(VIFId.Src_PDO_Max_Current);
                var maxPower = (VIFFieldEdit) dataBundle.Field(VIFId.Src_PDO_Max_Power);
                var minVoltage = (VIFFieldEdit) dataBundle.Field(VIFId.Src_PDO_Min_Voltage);
                var maxVoltage = (VIFFieldEdit) dataBundle.Field(VIFId.Src_PDO_Max_Voltage);

                // '<Unknown>' is passed for the type text, while the numeric values below pass
                // '--'.
                var typeString = pdoType.GetStringRepresentation("<Unknown>") + " Supply";
                var infoString = "";
                // The supply type's numeric value picks the detail text. Keys 2 and 3 share one
                // format. Any other value leaves infoString empty, so the line ends right after
                // 'Supply'.
                switch (pdoType.NumericValue)
                {
                    // Type 0 lists voltage, max current and peak current.
                    case 0:
                        infoString = " - voltage " + voltage.GetStringRepresentation("--") + " " + voltage.Units +
                                     ", max current " + maxCurrent.GetStringRepresentation("--") + " " +
                                     maxCurrent.Units +
                                     ", peak current " + peakCurrent.GetStringRepresentation("--") + ".";
                        break;
                    // Type 1 lists max power plus min and max voltage.
                    case 1:
                        infoString = " - max power " + maxPower.GetStringRepresentation("--") + " " + maxPower.Units +
                                     ", min voltage " + minVoltage.GetStringRepresentation("--") + " " +
                                     minVoltage.Units +
                                     ", max voltage " + maxVoltage.GetStringRepresentation("--") + " " +
                                     maxVoltage.Units + ".";
                        break;
                    // Types 2 and 3 list max current plus min and max voltage.
                    case 2:
                    case 3:
                        infoString = " - max current " + maxCurrent.GetStringRepresentation("--") + " " +
                                     maxCurrent.Units +
                                     ", min voltage " + minVoltage.GetStringRepresentation("--") + " " +
                                     minVoltage.Units +
                                     ", max voltage " + maxVoltage.GetStringRepresentation("--") + " " +
                                     maxVoltage.Units +
                                     ".";
                        break;
                    default:
                        break;
                }

                // Worked example: bundle number 2 with type value 0 gives 'Source PDO 2: <type
                // text> Supply - voltage ... , max current ... , peak current ... .'
                return "Source PDO " + dataBundle.BundleNumber + ": " + typeString + infoString;
            }

            // The list box and all five buttons are the PD Source tab's DocsSrcPdos controls. The
            // lambda builds a new DlgPdoSource from whatever argument the set passes in.
            var dataBundleControlSet = new DataBundleControlSet(scope: BundleId.SrcPdoList,
                                                                conditional: true,
                                                                theMainWindow: this,
                                                                tblblTitle: DocsSrcPdosTitle,
                                                                lstbxItems: DocsSrcPdosItems,
                                                                btnAdd: DocsSrcPdosAdd,
                                                                btnEdit: DocsSrcPdosEdit,
                                                                btnInsert: DocsSrcPdosInsert,
                                                                btnDelete: DocsSrcPdosDelete,
                                                                btnClear: DocsSrcPdosClear,
                                                                fncMakeDlg: (p) => new DlgPdoSource(p),
                                                                fncMakeString: MakeString,
                                                                _pdController: VIFDefs.GetCurrentComponent(),
                                                                dialogSubject: @"Source PDO"
                                                               );
            VIFDefs.AddCollectionControl(dataBundleControlSet);
            return dataBundleControlSet;
        }

        /// <summary>
        /// Fields for the PD Sink tab, all conditional with active {0}. The Sink PDO list is
        /// attached to this tab in InitializeFields.
        /// </summary>
        private Dictionary<VIFId, VIFField> InitPdSinkTabFields()
        {
            Dictionary<VIFId, VIFField> pdSinkFields = new Dictionary<VIFId, VIFField>();

            // Power as sink accepts 0 to 100000 mW, which is up to 100 W.
            VIFDefs.AddFieldNumericEdit(vifLookup: pdSinkFields, id: VIFId.PD_Power_As_Sink, conditional: true,
                                        active: new long[] {0}, fieldScope: BundleId.Component,
                                        control: EditPdPowerAsSink, labelControl: LabelPdPowerAsSink,
                                        minimum: 0, maximum: 100000, stepSize: 1, units: "mW");
            VIFDefs.AddFieldYesNo(vifLookup: pdSinkFields, id: VIFId.No_USB_Suspend_May_Be_Set, conditional: true,
                                  active: new long[] {0}, fieldScope: BundleId.Component,
                                  control: ComboNoUsbSuspendMayBeSet, labelControl: LabelNoUsbSuspendMayBeSet);
            VIFDefs.AddFieldYesNo(vifLookup: pdSinkFields, id: VIFId.GiveBack_May_Be_Set, conditional: true,
                                  active: new long[] {0}, fieldScope: BundleId.Component,
                                  control: ComboGiveBackMayBeSet, labelControl: LabelGiveBackMayBeSet);
            VIFDefs.AddFieldYesNo(vifLookup: pdSinkFields, id: VIFId.Higher_Capability_Set, conditional: true,
                                  active: new long[] {0}, fieldScope: BundleId.Component,
                                  control: ComboHigherCapabilitySet, labelControl: LabelHigherCapabilitySet);
            // Uses the same four FR swap current keys and labels as the source tab's field, under
            // the sink-side id.
            VIFDefs.AddFieldPulldown(vifLookup: pdSinkFields, id: VIFId.FR_Swap_Reqd_Type_C_Current_As_Initial_Source, conditional: true,
                                     active: new long[] {0}, fieldScope: BundleId.Component,
                                     control: ComboFrSwapReqdTypeCCurrent, labelControl: LabelFrSwapReqdTypeCCurrent,
                                     items: new SortedList<long, string>
                                            {
                                                {
                                                    0, "FR_Swap not supported"
                                                },
                                                {
                                                    1, "Default USB Power"
                                                },
                                                {
                                                    2, "1.5A @ 5V"
                                                },
                                                {
                                                    3, "3A @ 5V"
                                                }
                                            });
            // The number of sink PDOs accepts 1 to 7, the same range as the source count.
            VIFDefs.AddFieldNumericEdit(vifLookup: pdSinkFields, id: VIFId.Num_Snk_PDOs, conditional: true,
                                        active: new long[] {0}, fieldScope: BundleId.Component,
                                        control: EditNumSnkPdos, labelControl: LabelNumSnkPdos, minimum: 1,
                                        maximum: 7, stepSize: 1, units: "");
            return pdSinkFields;
        }

        /// <summary>
        /// Builds the sink PDO list editor with scope BundleId.SnkPdoList. Its shape matches the
        /// source builder, but it uses a DlgPdoSink factory and the DocsSnkPdos controls.
        /// </summary>
        private DataBundleControlSet InitSinkPdoControlSet()
        {
            // Describes one sink PDO as 'Sink PDO <BundleNumber>: <type> Supply' plus detail
            // chosen by supply type. Type 0 gives voltage and operating current; type 1 gives
            // operating power with min and max voltage; types 2 and 3 give operating current with
            // min and max voltage; any other value adds nothing.
            string MakeString(DataBundle dataBundle)
            {
                // Every cast runs before the switch, so each field must be of the named class no
                // matter which type is chosen.
                var pdoType = (VIFFieldCombo) dataBundle.Field(VIFId.Snk_PDO_Supply_Type);
                var voltage = (VIFFieldEdit) dataBundle.Field(VIFId.Snk_PDO_Voltage);
                var opCurrent = (VIFFieldEdit) dataBundle.Field(VIFId.Snk_PDO_Op_Current);
                var opPower = (VIFFieldEdit) dataBundle.Field(VIFId.Snk_PDO_Op_Power);
                var minVoltage = (VIFFieldEdit) dataBundle.Field(VIFId.Snk_PDO_Min_Voltage);
                var maxVoltage = (VIFFieldEdit) dataBundle.Field(VIFId.Snk_PDO_Max_Voltage);

                var typeString = pdoType.GetStringRepresentation("<Unknown>") + " Supply";
                var infoString = "";
                // Same case structure as the source description. The sink has no peak-current
                // field, so case 0 lists only two values.
                switch (pdoType.NumericValue)
                {
                    case 0:
                        infoString = " -  voltage " + voltage.GetStringRepresentation("--") + " " + voltage.Units +
                                     ", operating current " +
                                     opCurrent.GetStringRepresentation("--") + " " + opCurrent.Units + ".";
                        break;
                    case 1:
                        infoString = " - operating power " + opPower.GetStringRepresentation("--") + " " + opPower.Units +
                                     ", min voltage " + minVoltage.GetStringRepresentation("--") + " " +
                                     minVoltage.Units +
                                     ", max voltage " + maxVoltage.GetStringRepresentation("--") + " " +
                                     maxVoltage.Units +
                                     ".";
                        break;
                    case 2:
                    case 3:
                        infoString = " - operating current " + opCurrent.GetStringRepresentation("--") + " " +
                                     opCurrent.Units +
                                     ", min voltage " + minVoltage.GetStringRepresentation("--") + " " +
                                     minVoltage.Units +
                                     ", max voltage " + maxVoltage.GetStringRepresentation("--") + " " +
                                     maxVoltage.Units +
                                     ".";
                        break;
                    default:
                        break;
                }

                // Worked example: bundle number 1 with type value 1 gives 'Sink PDO 1: <type text>
                // Supply - operating power ... , min voltage ... , max voltage ... .'
                return "Sink PDO " + dataBundle.BundleNumber + ": " + typeString + infoString;
            }

            // Conditional true like the other PDO and SVID sets. The dialog subject passed is
            // 'Sink PDO'.
            var dataBundleControlSet = new DataBundleControlSet(scope: BundleId.SnkPdoList,
                conditional: true,
                theMainWindow: this,
                tblblTitle: DocsSnkPdosTitle,
                lstbxItems: DocsSnkPdosItems,
                btnAdd: DocsSnkPdosAdd,
                btnEdit: DocsSnkPdosEdit,
                btnInsert: DocsSnkPdosInsert,
                btnDelete: DocsSnkPdosDelete,
                btnClear: DocsSnkPdosClear,
                fncMakeDlg: (p) => new DlgPdoSink(p),
                fncMakeString: MakeString,
                _pdController: VIFDefs.GetCurrentComponent(),
                dialogSubject: @"Sink PDO"
            );

            VIFDefs.AddCollectionControl(dataBundleControlSet);
            return dataBundleControlSet;
        }

        /// <summary>
        /// Fields for the Dual Role tab: five yes/no power-role and fast-role swap flags, all
        /// conditional with active {0}.
        /// </summary>
        private Dictionary<VIFId, VIFField> InitDualRoleTabFields()
        {
            Dictionary<VIFId, VIFField> dualRoleFields = new Dictionary<VIFId, VIFField>();

            VIFDefs.AddFieldYesNo(vifLookup: dualRoleFields, id: VIFId.Accepts_PR_Swap_As_Src, conditional: true,
                                  active: new long[] {0}, fieldScope: BundleId.Component,
                                  control: ComboAcceptsPrSwapAsSrc, labelControl: LabelAcceptsPrSwapAsSrc);
            VIFDefs.AddFieldYesNo(vifLookup: dualRoleFields, id: VIFId.Accepts_PR_Swap_As_Snk, conditional: true,
                                  active: new long[] {0}, fieldScope: BundleId.Component,
                                  control: ComboAcceptsPrSwapAsSnk, labelControl: LabelAcceptsPrSwapAsSnk);
            VIFDefs.AddFieldYesNo(vifLookup: dualRoleFields, id: VIFId.Requests_PR_Swap_As_Src, conditional: true,
                                  active: new long[] {0}, fieldScope: BundleId.Component,
                                  control: ComboRequestsPrSwapAsSrc, labelControl: LabelRequestsPrSwapAsSrc);
            VIFDefs.AddFieldYesNo(vifLookup: dualRoleFields, id: VIFId.Requests_PR_Swap_As_Snk, conditional: true,
                                  active: new long[] {0}, fieldScope: BundleId.Component,
                                  control: ComboRequestsPrSwapAsSnk, labelControl: LabelRequestsPrSwapAsSnk);
            VIFDefs.AddFieldYesNo(vifLookup: dualRoleFields, id: VIFId.FR_Swap_Supported_As_Initial_Sink,
                                  conditional: true, active: new long[] {0}, fieldScope: BundleId.Component,
                                  control: ComboFrSwapSupportedAsSource,
                                  labelControl: LabelFrSwapSupportedAsSource);
            return dualRoleFields;
        }

        /// <summary>
        /// Fields for the SOP Discover Identity tab, all conditional with active {0}.
        /// </summary>
        private Dictionary<VIFId, VIFField> InitSopDiscoverIdTabFields()
        {
            Dictionary<VIFId, VIFField> sopDiscoverIdFields = new Dictionary<VIFId, VIFField>();

            // XID accepts 0 to 1048575, which is 2^20 − 1, the largest value that fits in 20 bits.
            // The cable e-marker tab's XID uses the same range.
            VIFDefs.AddFieldNumericEdit(vifLookup: sopDiscoverIdFields, id: VIFId.XID_SOP, conditional: true,
                                        active: new long[] {0}, fieldScope: BundleId.Component, control: EditXidSop,
                                        labelControl: LabelXidSop, minimum: 0, maximum: 1048575, stepSize: 1, units: "");
            VIFDefs.AddFieldYesNo(vifLookup: sopDiscoverIdFields, id: VIFId.Data_Capable_As_USB_Host_SOP,
                                  conditional: true, active: new long[] {0}, fieldScope: BundleId.Component,
                                  control: ComboDataCapableAsUsbHostSop, labelControl: LabelDataCapableAsUsbHostSop);
            VIFDefs.AddFieldYesNo(vifLookup: sopDiscoverIdFields, id: VIFId.Data_Capable_As_USB_Device_SOP,
                                  conditional: true, active: new long[] {0}, fieldScope: BundleId.Component,
                                  control: ComboDataCapableAsUsbDeviceSop,
                                  labelControl: LabelDataCapableAsUsbDeviceSop);
            // UFP product-type keys are 0, 1, 2, 3 and 5, with no 4, so key 5 pairs with the AMA
            // label. The DFP list below uses 0 to 4 and different labels for keys 2 and 3.
            VIFDefs.AddFieldPulldown(vifLookup: sopDiscoverIdFields, id: VIFId.Product_Type_UFP_SOP,
                                     conditional: true, active: new long[] {0}, fieldScope: BundleId.Component,
                                     control: ComboProductTypeUfpSop, labelControl: LabelProductTypeUfpSop,
                                     items: new SortedList<long, string>
                                            {
                                                {
                                                    0, "Undefined"
                                                },
                                                {
                                                    1, "PDUSB Hub"
                                                },
                                                {
                                                    2, "PDUSB Peripheral"
                                                },
                                                {
                                                    3, "PSD"
                                                },
                                                {
                                                    5, "Alternate Mode Adapter (AMA)"
                                                }
                                            });
            VIFDefs.AddFieldPulldown(vifLookup: sopDiscoverIdFields, id: VIFId.Product_Type_DFP_SOP,
                                     conditional: true, active: new long[] {0}, fieldScope: BundleId.Component,
                                     control: ComboProductTypeDfpSop, labelControl: LabelProductTypeDfpSop,
                                     items: new SortedList<long, string>
                                            {
                                                {
                                                    0, "Undefined"
                                                },
                                                {
                                                    1, "PDUSB Hub"
                                                },
                                                {
                                                    2, "PDUSB Host"
                                                },
                                                {
                                                    3, "Power Brick"
                                                },
                                                {
                                                    4, "Alternate Mode Controller (AMC)"
                                                }
                                            });
            // The DFP VDO port number accepts 0 to 31.
            VIFDefs.AddFieldNumericEdit(vifLookup: sopDiscoverIdFields, id: VIFId.DFP_VDO_Port_Number,
                                        conditional: true, active: new long[] {0}, fieldScope: BundleId.Component,
                                        control: EditDfpVdoPortNumber, labelControl: LabelDfpVdoPortNumber, minimum: 0,
                                        maximum: 31, stepSize: 1, units: "");
            VIFDefs.AddFieldYesNo(vifLookup: sopDiscoverIdFields, id: VIFId.Modal_Operation_Supported_SOP,
                                  conditional: true, active: new long[] {0}, fieldScope: BundleId.Component,
                                  control: ComboModalOperationSupportedSop,
                                  labelControl: LabelModalOperationSupportedSop);
            // The USB VID, PID and bcdDevice for SOP are hex fields of at least 4 digits each.
            VIFDefs.AddFieldHexDigits(vifLookup: sopDiscoverIdFields, id: VIFId.USB_VID_SOP, conditional: true,
                                      active: new long[] {0}, fieldScope: BundleId.Component, control: EditUsbVidSop,
                                      labelControl: LabelUsbVidSop, minimumDigits: 4);
            VIFDefs.AddFieldHexDigits(vifLookup: sopDiscoverIdFields, id: VIFId.PID_SOP, conditional: true,
                                      active: new long[] {0}, fieldScope: BundleId.Component, control: EditPidSop,
                                      labelControl: LabelPidSop, minimumDigits: 4);
            VIFDefs.AddFieldHexDigits(vifLookup: sopDiscoverIdFields, id: VIFId.bcdDevice_SOP, conditional: true,
                                      active: new long[] {0}, fieldScope: BundleId.Component, control: EditBcdDeviceSop,
                                      labelControl: LabelBcdDeviceSop, minimumDigits: 4);

            return sopDiscoverIdFields;
        }

        /// <summary>
        /// Fields for the SOP Modes tab: whether the SVID set is fixed, plus minimum and maximum
        /// SVID counts, each 1 to 52. The per-SVID list is attached to this tab in
        /// InitializeFields.
        /// </summary>
        private Dictionary<VIFId, VIFField> InitSopModesTabFields()
        {
            Dictionary<VIFId, VIFField> sopModesFields = new Dictionary<VIFId, VIFField>();

            VIFDefs.AddFieldYesNo(vifLookup: sopModesFields, id: VIFId.SVID_Fixed_SOP, conditional: true,
                                  active: new long[] {0}, fieldScope: BundleId.Component, control: ComboSvidFixedSop,
                                  labelControl: LabelSvidFixedSop);
            VIFDefs.AddFieldNumericEdit(vifLookup: sopModesFields, id: VIFId.Num_SVIDs_Min_SOP, conditional: true,
                                        active: new long[] {0}, fieldScope: BundleId.Component,
                                        control: EditNumSvidsMinSop, labelControl: LabelNumSvidsMinSop, minimum: 1,
                                        maximum: 52, stepSize: 1, units: "");
            VIFDefs.AddFieldNumericEdit(vifLookup: sopModesFields, id: VIFId.Num_SVIDs_Max_SOP, conditional: true,
                                        active: new long[] {0}, fieldScope: BundleId.Component,
                                        control: EditNumSvidsMaxSop, labelControl: LabelNumSvidsMaxSop, minimum: 1,
                                        maximum: 52, stepSize: 1, units: "");
            return sopModesFields;
        }

        /// <summary>
        /// Builds the SOP SVID list editor with scope BundleId.SOPSVIDList, a DlgSvidSop factory
        /// and the DocsSopSvids controls.
        /// </summary>
        private DataBundleControlSet InitSopSvidControlSet()
        {
            // Describes one SOP SVID bundle as 'SVID <BundleNumber>: <SVID text> - Fixed modes:
            // ..., minimum modes: ..., maximum modes: ....'
            string MakeString(DataBundle dataBundle)
            {
                // The SVID is read through StringValue directly rather than
                // GetStringRepresentation, so no '--' argument is given for it.
                var svidStr = (VIFFieldString) dataBundle.Field(VIFId.SVID_SOP);
                // SVID_Modes_Fixed_SOP must be a VIFFieldComboYesNo and both mode counts must be
                // VIFFieldEdit, or the cast throws.
                var svidModesFixed = (VIFFieldComboYesNo) dataBundle.Field(VIFId.SVID_Modes_Fixed_SOP);
                var svidNumModesMin = (VIFFieldEdit) dataBundle.Field(VIFId.SVID_Num_Modes_Min_SOP);
                var svidNumModesMax = (VIFFieldEdit) dataBundle.Field(VIFId.SVID_Num_Modes_Max_SOP);

                return "SVID " + dataBundle.BundleNumber + ": " +
                       svidStr.StringValue +
                       " - Fixed modes: " + svidModesFixed.GetStringRepresentation("--") +
                       ", minimum modes: " + svidNumModesMin.GetStringRepresentation("--") +
                       ", maximum modes: " + svidNumModesMax.GetStringRepresentation("--") +
                       ".";
            }

            var dataBundleControlSet = new DataBundleControlSet(scope: BundleId.SOPSVIDList,
                                                                conditional: true,
                                                                theMainWindow: this,
                                                                tblblTitle: DocsSopSvidsTitle,
                                                                lstbxItems: DocsSopSvidsItems,
                                                                btnAdd: DocsSopSvidsAdd,
                                                                btnEdit: DocsSopSvidsEdit,
                                                                btnInsert: DocsSopSvidsInsert,
                                                                btnDelete: DocsSopSvidsDelete,
                                                                btnClear: DocsSopSvidsClear,
                                                                fncMakeDlg: (p) => new DlgSvidSop(p),
                                                                fncMakeString: MakeString,
                                                                _pdController: VIFDefs.GetCurrentComponent(),
                                                                dialogSubject: @"SOP SVID"
                                                               );
            VIFDefs.AddCollectionControl(dataBundleControlSet);
            return dataBundleControlSet;
        }


        /// <summary>
        /// Fields for the AMA tab, all conditional with active {0}.
        /// </summary>
        private Dictionary<VIFId, VIFField> InitAmaTabFields()
        {
            Dictionary<VIFId, VIFField> amaFields = new Dictionary<VIFId, VIFField>();

            // Hardware and firmware versions are hex fields that need at least 1 digit, unlike the
            // 4-digit VID and PID fields.
            VIFDefs.AddFieldHexDigits(vifLookup: amaFields, id: VIFId.AMA_HW_Vers, conditional: true, active: new long[] { 0 },
                                fieldScope: BundleId.Component, control: EditAmaHwVers, labelControl: LabelAmaHwVers,
                                minimumDigits: 1);
            VIFDefs.AddFieldHexDigits(vifLookup: amaFields, id: VIFId.AMA_FW_Vers, conditional: true,
                                      active: new long[] {0}, fieldScope: BundleId.Component, control: EditAmaFwVers,
                                      labelControl: LabelAmaFwVers, minimumDigits: 1);
            VIFDefs.AddFieldYesNo(vifLookup: amaFields, id: VIFId.AMA_VCONN_Reqd, conditional: true,
                                  active: new long[] {0}, fieldScope: BundleId.Component, control: ComboAmaVconnReqd,
                                  labelControl: LabelAmaVconnReqd);
            // VCONN power keys 0 to 6 map to 1W, 1.5W, 2W, 3W, 4W, 5W and 6W, so the key and the
            // wattage differ: key 1 is 1.5W and key 3 is 3W.
            VIFDefs.AddFieldPulldown(vifLookup: amaFields, id: VIFId.AMA_VCONN_Power, conditional: true,
                                     active: new long[] {0}, fieldScope: BundleId.Component,
                                     control: ComboAmaVconnPower, labelControl: LabelAmaVconnPower,
                                     items: new SortedList<long, string>
                                            {
                                                {
                                                    0, "1W"
                                                },
                                                {
                                                    1, "1.5W"
                                                },
                                                {
                                                    2, "2W"
                                                },
                                                {
                                                    3, "3W"
                                                },
                                                {
                                                    4, "4W"
                                                },
                                                {
                                                    5, "5W"
                                                },
                                                {
                                                    6, "6W"
                                                }
                                            });
            VIFDefs.AddFieldYesNo(vifLookup: amaFields, id: VIFId.AMA_VBUS_Reqd, conditional: true,
                                  active: new long[] {0}, fieldScope: BundleId.Component, control: ComboAmaVbusReqd,
                                  labelControl: LabelAmaVbusReqd);
            // Superspeed support keys run 0 to 3, with key 3 the billboard-only choice.
            VIFDefs.AddFieldPulldown(vifLookup: amaFields, id: VIFId.AMA_Superspeed_Support,
                                     conditional: true, active: new long[] {0}, fieldScope: BundleId.Component,
                                     control: ComboAmaSuperspeedSupport, labelControl: LabelAmaSuperspeedSupport,
                                     items: new SortedList<long, string>
                                            {
                                                {
                                                    0, "USB 2.0 only"
                                                },
                                                {
                                                    1, "USB 3.2 Gen 1"
                                                },
                                                {
                                                    2, "USB 3.2 Gen 2"
                                                },
                                                {
                                                    3, "USB 2.0 Billboard Only"
                                                }
                                            });
            return amaFields;
        }

        /// <summary>
        /// Fields for the Cable/eMarker tab, all conditional. Identity fields (XID, data
        /// capability, product type, VID, PID and bcdDevice) use active {0,1}; the rest use {1}
        /// alone.
        /// </summary>
        private Dictionary<VIFId, VIFField> InitCableEMarkerTabFields()
        {
            Dictionary<VIFId, VIFField> cableEMarkerFields = new Dictionary<VIFId, VIFField>();

            VIFDefs.AddFieldNumericEdit(vifLookup: cableEMarkerFields, id: VIFId.XID, conditional: true,
                                        active: new long[] {0, 1}, fieldScope: BundleId.Component, control: EditXid,
                                        labelControl: LabelXid, minimum: 0, maximum: 1048575, stepSize: 1, units: "");
            VIFDefs.AddFieldYesNo(vifLookup: cableEMarkerFields, id: VIFId.Data_Capable_As_USB_Host, conditional: true,
                                  active: new long[] {0, 1}, fieldScope: BundleId.Component,
                                  control: ComboDataCapableAsUsbHost, labelControl: LabelDataCapableAsUsbHost);
            VIFDefs.AddFieldYesNo(vifLookup: cableEMarkerFields, id: VIFId.Data_Capable_As_USB_Device, conditional: true,
                                  active: new long[] {0, 1}, fieldScope: BundleId.Component,
                                  control: ComboDataCapableAsUsbDevice, labelControl: LabelDataCapableAsUsbDevice);
            // Product type keys are only 3, 4 and 6, so none of 0 to 2 or 5 pairs with a label.
            VIFDefs.AddFieldPulldown(vifLookup: cableEMarkerFields, id: VIFId.Product_Type, conditional: true,
                                     active: new long[] {0, 1}, fieldScope: BundleId.Component,
                                     control: ComboProductType, labelControl: LabelProductType,
                                     items: new SortedList<long, string>
                                            {
                                                {
                                                    3, "Passive Cable"
                                                },
                                                {
                                                    4, "Active Cable"
                                                },
                                                {
                                                    6, "VCONN-Powered Device (VPD)"
                                                }
                                            });
            // From here on, every field in this method is registered with active {1}.
            VIFDefs.AddFieldYesNo(vifLookup: cableEMarkerFields, id: VIFId.Modal_Operation_Supported,
                                  conditional: true, active: new long[] {1}, fieldScope: BundleId.Component,
                                  control: ComboModalOperationSupported, labelControl: LabelModalOperationSupported);
            VIFDefs.AddFieldHexDigits(vifLookup: cableEMarkerFields, id: VIFId.USB_VID, conditional: true,
                                      active: new long[] {0, 1}, fieldScope: BundleId.Component, control: EditUsbVid,
                                      labelControl: LabelUsbVid, minimumDigits: 4);
            VIFDefs.AddFieldHexDigits(vifLookup: cableEMarkerFields, id: VIFId.PID, conditional: true,
                                      active: new long[] {0, 1}, fieldScope: BundleId.Component, control: EditPid,
                                      labelControl: LabelPid, minimumDigits: 4);
            VIFDefs.AddFieldHexDigits(vifLookup: cableEMarkerFields, id: VIFId.bcdDevice, conditional: true,
                                      active: new long[] {0, 1}, fieldScope: BundleId.Component,
                                      control: EditBcdDevice, labelControl: LabelBcdDevice, minimumDigits: 4);
            // Cable hardware and firmware versions need at least 1 hex digit, like the AMA
            // versions.
            VIFDefs.AddFieldHexDigits(vifLookup: cableEMarkerFields, id: VIFId.Cable_HW_Vers, conditional: true,
                                      active: new long[] {1}, fieldScope: BundleId.Component, control: EditCableHwVers,
                                      labelControl: LabelCableHwVers, minimumDigits: 1);
            VIFDefs.AddFieldHexDigits(vifLookup: cableEMarkerFields, id: VIFId.Cable_FW_Vers, conditional: true,
                                      active: new long[] {1}, fieldScope: BundleId.Component, control: EditCableFwVers,
                                      labelControl: LabelCableFwVers, minimumDigits: 1);
            // Type-C-to-A/B/C keys run 0 to 2. The captive variant below uses keys 2 and 3.
            VIFDefs.AddFieldPulldown(vifLookup: cableEMarkerFields, id: VIFId.Type_C_To_Type_A_B_C,
                                     conditional: true, active: new long[] {1}, fieldScope: BundleId.Component,
                                     control: ComboTypeCToTypeABC, labelControl: LabelTypeCToTypeABC,
                                     items: new SortedList<long, string>
                                            {
                                                {
                                                    0, "Type-A"
                                                },
                                                {
                                                    1, "Type-B"
                                                },
                                                {
                                                    2, "Type-C®"
                                                }
                                            });
            VIFDefs.AddFieldPulldown(vifLookup: cableEMarkerFields, id: VIFId.Type_C_To_Type_C_Capt_Vdm_V2,
                                     conditional: true, active: new long[] {1}, fieldScope: BundleId.Component,
                                     control: ComboTypeCToTypeCCaptVdmV2, labelControl: LabelTypeCToTypeCCaptVdmV2,
                                     items: new SortedList<long, string>
                                            {
                                                {
                                                    2, "USB Type-C®"
                                                },
                                                {
                                                    3, "Captive"
                                                }
                                            });
            VIFDefs.AddFieldPulldown(vifLookup: cableEMarkerFields, id: VIFId.Type_C_To_Plug_Receptacle,
                                     conditional: true, active: new long[] {1}, fieldScope: BundleId.Component,
                                     control: ComboTypeCToPlugReceptacle, labelControl: LabelTypeCToPlugReceptacle,
                                     items: new SortedList<long, string>
                                            {
                                                {
                                                    0, "Plug"
                                                },
                                                {
                                                    1, "Receptacle"
                                                }
                                            });
            VIFDefs.AddFieldPulldown(vifLookup: cableEMarkerFields, id: VIFId.Cable_Latency, conditional: true,
                                     active: new long[] {1}, fieldScope: BundleId.Component,
                                     control: ComboCableLatency, labelControl: LabelCableLatency,
                                     items: new SortedList<long, string>());
            // Termination type keys 0 to 3 go from both ends passive without VCONN to both ends
            // active.
            VIFDefs.AddFieldPulldown(vifLookup: cableEMarkerFields, id: VIFId.Cable_Termination_Type,
                                     conditional: true, active: new long[] {1}, fieldScope: BundleId.Component,
                                     control: ComboCableTerminationType, labelControl: LabelCableTerminationType,
                                     items: new SortedList<long, string>
                                            {
                                                {
                                                    0, "Both ends Passive, VCONN not required"
                                                },
                                                {
                                                    1, "Both ends Passive, VCONN required"
                                                },
                                                {
                                                    2, "One end Active, one end passive, VCONN required"
                                                },
                                                {
                                                    3, "Both ends Active, VCONN required"
                                                }
                                            });
            VIFDefs.AddFieldYesNo(vifLookup: cableEMarkerFields, id: VIFId.VBUS_Through_Cable, conditional: true,
                                  active: new long[] {1}, fieldScope: BundleId.Component,
                                  control: ComboVbusThroughCable, labelControl: LabelVbusThroughCable);
            // VBUS current keys are 1 for 3A and 2 for 5A, with no 0.
            VIFDefs.AddFieldPulldown(vifLookup: cableEMarkerFields, id: VIFId.Cable_VBUS_Current,
                                     conditional: true, active: new long[] {1}, fieldScope: BundleId.Component,
                                     control: ComboCableVbusCurrent, labelControl: LabelCableVbusCurrent,
                                     items: new SortedList<long, string>
                                            {
                                                {
                                                    1, "3A"
                                                },
                                                {
                                                    2, "5A"
                                                }
                                            });
            VIFDefs.AddFieldYesNo(vifLookup: cableEMarkerFields, id: VIFId.Cable_SOP_PP_Controller, conditional: true,
                                  active: new long[] {1}, fieldScope: BundleId.Component,
                                  control: ComboCableSopPPController, labelControl: LabelCableSopPPController);
            // Superspeed keys run 0 to 2 with 'USB 3.1' labels, whereas the AMA tab's list uses
            // 'USB 3.2' labels for the same keys.
            VIFDefs.AddFieldPulldown(vifLookup: cableEMarkerFields, id: VIFId.Cable_Superspeed_Support,
                                     conditional: true, active: new long[] {1}, fieldScope: BundleId.Component,
                                     control: ComboCableSuperspeedSupport, labelControl: LabelCableSuperspeedSupport,
                                     items: new SortedList<long, string>
                                            {
                                                {
                                                    0, "USB 2.0 only"
                                                },
                                                {
                                                    1, "USB 3.1 Gen 1"
                                                },
                                                {
                                                    2, "USB 3.1 Gen 2"
                                                }
                                            });
            // Max VBUS voltage keys 0 to 3 step by 10 V from 20V to 50V, so the voltage is 20 + 10
            // × key.
            VIFDefs.AddFieldPulldown(vifLookup: cableEMarkerFields, id: VIFId.Max_VBUS_Voltage_Vdm_V2,
                                     conditional: true, active: new long[] {1}, fieldScope: BundleId.Component,
                                     control: ComboMaxVbusVoltageVdmV2, labelControl: LabelMaxVbusVoltageVdmV2,
                                     items: new SortedList<long, string>
                                            {
                                                {
                                                    0, "20V"
                                                },
                                                {
                                                    1, "30V"
                                                },
                                                {
                                                    2, "40V"
                                                },
                                                {
                                                    3, "50V"
                                                }
                                            });
            // The cable's manufacturer info flag has its own VID and PID hex fields, separate from
            // the port-level Manufacturer_Info fields on the General PD tab.
            VIFDefs.AddFieldYesNo(vifLookup: cableEMarkerFields, id: VIFId.Manufacturer_Info_Supported,
                                  conditional: true, active: new long[] {1}, fieldScope: BundleId.Component,
                                  control: ComboManufacturerInfoSupported, labelControl: LabelManufacturerInfoSupported);
            VIFDefs.AddFieldHexDigits(vifLookup: cableEMarkerFields, id: VIFId.Manufacturer_Info_VID,
                                      conditional: true, active: new long[] {1}, fieldScope: BundleId.Component,
                                      control: EditManufacturerInfoVid, labelControl: LabelManufacturerInfoVid,
                                      minimumDigits: 4);
            VIFDefs.AddFieldHexDigits(vifLookup: cableEMarkerFields, id: VIFId.Manufacturer_Info_PID,
                                      conditional: true, active: new long[] {1}, fieldScope: BundleId.Component,
                                      control: EditManufacturerInfoPid, labelControl: LabelManufacturerInfoPid,
                                      minimumDigits: 4);
            VIFDefs.AddFieldYesNo(vifLookup: cableEMarkerFields, id: VIFId.Chunking_Implemented, conditional: true,
                                  active: new long[] {1}, fieldScope: BundleId.Component,
                                  control: ComboChunkingImplemented, labelControl: LabelChunkingImplemented);
            VIFDefs.AddFieldYesNo(vifLookup: cableEMarkerFields, id: VIFId.Security_Msgs_Supported,
                                  conditional: true, active: new long[] {1}, fieldScope: BundleId.Component,
                                  control: ComboSecurityMsgsSupported, labelControl: LabelSecurityMsgsSupported);
            return cableEMarkerFields;
        }

        /// <summary>
        /// Fields for the Cable Modes tab, all with active {1}: a fixed-SVID flag and minimum and
        /// maximum SVID counts of 1 to 52, the same as the SOP Modes tab. The cable SVID list is
        /// attached to this tab.
        /// </summary>
        private Dictionary<VIFId, VIFField> InitCableModesTabFields()
        {
            Dictionary<VIFId, VIFField> cableModesFields = new Dictionary<VIFId, VIFField>();

            VIFDefs.AddFieldYesNo(vifLookup: cableModesFields, id: VIFId.SVID_Fixed, conditional: true, active: new long[] {1},
                                  fieldScope: BundleId.Component, control: ComboSvidFixed, labelControl: LabelSvidFixed);
            VIFDefs.AddFieldNumericEdit(vifLookup: cableModesFields, id: VIFId.Cable_Num_SVIDs_Min,
                                        conditional: true, active: new long[] {1}, fieldScope: BundleId.Component,
                                        control: EditCableNumSvidsMin, labelControl: LabelCableNumSvidsMin,
                                        minimum: 1, maximum: 52, stepSize: 1, units: "");
            VIFDefs.AddFieldNumericEdit(vifLookup: cableModesFields, id: VIFId.Cable_Num_SVIDs_Max,
                                        conditional: true, active: new long[] {1}, fieldScope: BundleId.Component,
                                        control: EditCableNumSvidsMax, labelControl: LabelCableNumSvidsMax,
                                        minimum: 1, maximum: 52, stepSize: 1, units: "");
            return cableModesFields;
        }

        /// <summary>
        /// Builds the cable SVID list editor with scope BundleId.CableSVIDList and a DlgSvidCable
        /// factory. Apart from its ids and controls, it matches the SOP SVID builder.
        /// </summary>
        private DataBundleControlSet InitCableSvidControlSet()
        {
            // Same text layout as the SOP SVID description, reading the cable-side ids SVID,
            // SVID_Modes_Fixed, SVID_Num_Modes_Min and SVID_Num_Modes_Max.
            string MakeString(DataBundle dataBundle)
            {
                var svidStr = (VIFFieldString) dataBundle.Field(VIFId.SVID);
                var svidModesFixed = (VIFFieldComboYesNo) dataBundle.Field(VIFId.SVID_Modes_Fixed);
                var svidNumModesMin = (VIFFieldEdit) dataBundle.Field(VIFId.SVID_Num_Modes_Min);
                var svidNumModesMax = (VIFFieldEdit) dataBundle.Field(VIFId.SVID_Num_Modes_Max);

                return "SVID " + dataBundle.BundleNumber + ": " +
                       svidStr.StringValue +
                       " - Fixed modes: " + svidModesFixed.GetStringRepresentation("--") +
                       ", minimum modes: " + svidNumModesMin.GetStringRepresentation("--") +
                       ", maximum modes: " + svidNumModesMax.GetStringRepresentation("--") +
                       ".";
            }

            var dataBundleControlSet = new DataBundleControlSet(scope: BundleId.CableSVIDList,
                conditional: true,
                theMainWindow: this,
                tblblTitle: DocsCableSvidsTitle,
                lstbxItems: DocsCableSvidsItems,
                btnAdd: DocsCableSvidsAdd,
                btnEdit: DocsCableSvidsEdit,
                btnInsert: DocsCableSvidsInsert,
                btnDelete: DocsCableSvidsDelete,
                btnClear: DocsCableSvidsClear,
                fncMakeDlg: (p) => new DlgSvidCable(p),
                fncMakeString: MakeString,
                _pdController: VIFDefs.GetCurrentComponent(),
                dialogSubject: @"Cable SVID"
            );
            VIFDefs.AddCollectionControl(dataBundleControlSet);
            return dataBundleControlSet;
        }

        /// <summary>
        /// Fields for the Retimer tab. Retimer_Type uses active {1,2}, the only such set in this
        /// file, while Repeater_Two_Type uses {1}.
        /// </summary>
        private Dictionary<VIFId, VIFField> InitRetimerTabFields()
        {
            Dictionary<VIFId, VIFField> retimerFields = new Dictionary<VIFId, VIFField>();
            VIFDefs.AddFieldPulldown(vifLookup: retimerFields, id: VIFId.Retimer_Type,
                                     conditional: true, active: new long[] {1, 2}, fieldScope: BundleId.Component,
                                     control: ComboRetimerType, labelControl: LabelRetimerType,
                                     items: new SortedList<long, string>
                                            {
                                                {
                                                    0, "SRIS"
                                                },
                                                {
                                                    1, "Bit-Level"
                                                }
                                            });
            // The second repeater type offers the two re-timer kinds plus a re-driver, keyed 0 to
            // 2.
            VIFDefs.AddFieldPulldown(vifLookup: retimerFields, id: VIFId.Repeater_Two_Type,
                conditional: true, active: new long[] { 1 }, fieldScope: BundleId.Component,
                control: ComboRepeaterTwoType, labelControl: LabelRepeaterTwoType,
                items: new SortedList<long, string>
                {
                    {
                        0, "SRIS Re-timer"
                    },
                    {
                        1, "Bit-Level Re-timer"
                    },
                    {
                        2, "Re-driver"
                    }
                });
            return retimerFields;
        }

        #endregion

        #region Methods

        /// <summary>
        ///   Main constructor.
        /// </summary>
        public MainWindow(VifViewModel viewModel)
        {
            // Any exception during setup closes the window and is rethrown as VIFEditorException,
            // with the original as the inner exception, so a half-built window is not left open.
            try
            {
                App.Log("Initializing main window.", LogLevel.Normal, LogMsgBox.NoShow);
                // Changes the tooltip default for every Control so tooltips also appear on
                // disabled controls. WPF accepts one metadata override per property and type, so
                // constructing a second MainWindow in the same process would throw here and end in
                // the catch below.
                ToolTipService.ShowOnDisabledProperty.OverrideMetadata(typeof(Control),
                                                                       new FrameworkPropertyMetadata(true));
                // 60 * 60 * 1000 ms is 3,600,000 ms, so tooltips stay up for one hour.
                ToolTipService.ShowDurationProperty.OverrideMetadata(typeof(Control),
                                                                     new
                                                                         FrameworkPropertyMetadata(60 * 60 * 1000));
                // Must run before any named XAML element (BtnDebug, TabCtrlMain, the tab and field
                // controls) is used below, because it creates and assigns them.
                InitializeComponent();
                // Set before InitializeFields and before any handler can fire, since the ViewModel
                // property reads it.
                DataContext = viewModel;
                Title = App.AppVersionDescription;
                // A new DebugOptions is published before the Closing handler and the debug dialog
                // can read it.
                VIFDefs.DebugOptions = new DebugOptions();
                // The debug button is visible only when App.ReadYesNoEnvironmentVariable returns
                // true for VIF_EDITOR_DEBUG. Hidden keeps the button's layout space, unlike
                // Collapsed.
                var debugMode = App.ReadYesNoEnvironmentVariable("VIF_EDITOR_DEBUG", out var exception);
                BtnDebug.Visibility = debugMode ? Visibility.Visible : Visibility.Hidden;
                // A failure reading the variable is only logged, and startup continues with
                // whatever debugMode was returned.
                if (exception != null)
                {
                    App.Log(exception, LogLevel.Normal, LogMsgBox.NoShow);
                }
                
                App.Log($"Running in developer/debug mode: {debugMode}.", LogLevel.Normal, LogMsgBox.NoShow);
                // The wrapper must exist and be published to VIFDefs before InitializeFields,
                // which adds every tab item to it.
                TheVifTabControl = new VIFTabControl(TabCtrlMain);
                VIFDefs.VIFTabControl = TheVifTabControl;
                InitializeFields();

                App.Log("Completed main window initialization.", LogLevel.Normal, LogMsgBox.NoShow);
            }
            catch (Exception ex)
            {
                Close();
                throw new VIFEditorException("FATAL ERROR: Could not initialize main window.", ex);
            }
        }

        /// <summary>
        /// Cancel path: marks the close as a cancel, so Closing prompts about unsaved work instead
        /// of saving.
        /// </summary>
        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            ExitByCancel = true;
            Close();
        }

        /// <summary>
        /// Exit path: clears ExitByCancel, so Closing tries DoSave before letting the window go.
        /// </summary>
        private void BtnExit_Click(object sender, RoutedEventArgs e)
        {
            ExitByCancel = false;
            Close();
        }

        /// <summary>
        /// The release notes window opens modally, owned by this window, and blocks until it is
        /// closed.
        /// </summary>
        private void BtnReleaseNotes_Click(object sender, RoutedEventArgs e)
        {
            var relNotes = new ReleaseNotes {Owner = this};
            relNotes.ShowDialog();
        }

        /// <summary>
        /// Loading is handed to the view model, which receives this window.
        /// </summary>
        private void BtnLoadVIF_Click(object sender, RoutedEventArgs e)
        {
            ViewModel.UserLoadVif(this);
        }

        private void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            // With no current VifName the save goes through DoSave. Otherwise the view model
            // writes straight to VifName.
            if (string.IsNullOrEmpty(VIFDefs.VifName))
            {
                ViewModel.DoSave(SaveType.Save, -1);
            }
            else
            {
                ViewModel.WriteToFile(SaveType.Save, VIFDefs.VifName, -1, true);
            }
        }

        /// <summary>
        /// Opens the debug options editor modally on the shared VIFDefs.DebugOptions instance. Any
        /// exception from the dialog is logged with a message box instead of escaping the click
        /// handler.
        /// </summary>
        private void BtnDebug_Click(object sender, RoutedEventArgs e)
        {
            var debugOptionsWindow = new DebugOptionsWindow(VIFDefs.DebugOptions) {Owner = this};
            try
            {
                debugOptionsWindow.ShowDialog();
            }
            catch (Exception ex)
            {
                App.Log(ex, "Debug Error", LogLevel.Normal, LogMsgBox.Show);
            }
        }

        /// <summary>
        /// Asks for a product type in DlgNewVIF. Only if the dialog returns true and
        /// VIF.IsValidVifProductType accepts the chosen index does it clear the current VIF and set
        /// up the new one.
        /// </summary>
        private void BtnNewVIF_Click(object sender, RoutedEventArgs e)
        {
            App.Log("User has selected the New VIF button.", LogLevel.DebugHigh,
                    LogMsgBox.NoShow);

            // The dialog is owned by the application's main window and gets its own
            // DlgNewVIFViewModel, built from VifViewModel.VIF_Product_Type_List.
            var dlg = new DlgNewVIF { Owner = Application.Current.MainWindow };
            var dlgViewMod = new DlgNewVIFViewModel(VifViewModel.VIF_Product_Type_List);
            dlg.DataContext = dlgViewMod;
            // ShowDialog returns bool?, so comparing with true treats both false and null as a
            // cancelled dialog.
            var dlgResult = dlg.ShowDialog() == true;
            if (dlgResult &&   VIF.IsValidVifProductType(dlgViewMod.ProductTypeIndex))
            {
                // This keeps the clear bit from asking for confirmation in DoClear.
                ViewModel.DoClear(Owner, false, true);
                // The product type is set after DoClear and then shown with UpdateVifDisplay.
                ViewModel.VIF_Product_Type = dlgViewMod.ProductTypeIndex;
                ViewModel.UpdateVifDisplay();
                // Both flags are reset last. With ClearBit false, the Closing handler runs its
                // normal checks again, and with DirtyBit false the new VIF starts with no unsaved
                // changes.
                ViewModel.ClearBit = false;
                ViewModel.DirtyBit = false;
            }
        }

        /// <summary>
        /// Runs on every close request. If ClearBit is set, it returns at once and the window
        /// closes with no prompt or save. A cancel-style close asks for confirmation only when
        /// prompts are not suppressed and DirtyBit is set, and the window stays open unless the
        /// answer is Yes. An Exit close calls DoSave, and if that returns false it cancels the
        /// close.
        /// </summary>
        private void WindowMainVifEditor_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // A debug-build check only. In release builds a null ViewModel fails on the next line
            // instead.
            Debug.Assert(ViewModel != null, "ViewModel != null");
            if (ViewModel.ClearBit)
            {
                return;
            }
            if (ExitByCancel)
            {
                if (!VIFDefs.DebugOptions.SuppressPrompts)
                {
                    if (ViewModel.DirtyBit)
                    {
                        if (MessageBox.Show(this,
                                            "If you exit the VIF Editor, you will lose all your work.  Are you sure you want to do this?",
                                            "Cancel",
                                            MessageBoxButton.YesNo, MessageBoxImage.Warning)
                            != MessageBoxResult.Yes)
                        {
                            e.Cancel = true;
                        }
                    }
                }
            }
            else
            {
                // When DoSave returns false, the close is cancelled and ExitByCancel is set back
                // to true, so a later close through the close box goes down the prompt path
                // instead of saving again.
                if (!ViewModel.DoSave(SaveType.Save, -1))
                {
                    e.Cancel = true;
                    ExitByCancel = true;
                }
            }
        }

        private void BtnSaveAs_Click(object sender, RoutedEventArgs e)
        {
            // Calls DoSave with the same arguments BtnSave_Click uses when no VifName is set.
            ViewModel.DoSave(SaveType.Save, -1);
        }


        private void BtnClear_Click(object sender, RoutedEventArgs e)
        {
            // Clears through the view model with this window as owner and the flags true, false,
            // the reverse of the pair BtnNewVIF_Click passes.
            ViewModel.DoClear(this, true, false);
        }

        /// <summary>
        /// Applies a product-type index from ListBoxProductType to the view model and refreshes the
        /// display. SelectedIndex is -1 when nothing is selected, and that value is passed on as
        /// is.
        /// </summary>
        private void DoSelectProductType(int index)
        {
            App.Log("User has selected the New VIF button.", LogLevel.DebugHigh,
                    LogMsgBox.NoShow);

            ViewModel.VIF_Product_Type = index;
            ViewModel.UpdateVifDisplay();
        }

        private void BtnSelectProductType_OnClick(object sender, RoutedEventArgs e)
        {
            // select the corresponding tab
            DoSelectProductType(ListBoxProductType.SelectedIndex);
        }

        /// <summary>
        /// Double-clicking the product-type list does the same as the select button.
        /// </summary>
        private void VifProductType_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            DoSelectProductType(ListBoxProductType.SelectedIndex);
        }
        #endregion
    }
}
