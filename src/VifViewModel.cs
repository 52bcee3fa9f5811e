/*
 * View model for the editor's main window: it wraps one VIF document and exposes its admin text
 * fields, product type, file metadata and component list for binding. It also carries the dirty,
 * clear and startup flags that decide when prompts appear. Loading goes through DoLoadVif, which
 * calls VIFIO.LoadVif and then revalidates the display, while LoadVif copies a given VIF's fields
 * and components into the wrapped one. Saving asks for a name in DoSave, then WriteToFile writes
 * an XML file plus text files per component into the application directory. Field edits reach the
 * VIF through per-field change handlers that also mark the document dirty.
 */
#pragma warning disable 1591

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Microsoft.Win32;

namespace XmlVifEditor
{
    public class VifViewModel : ObservableObject
    {
        /// <summary>
        /// Callers pass these to GenerateFilePath: the text extension for per-component files, the
        /// XML extension for the main save.
        /// </summary>
        public const string TextExtension = ".txt";
        public const string XmlExtension = ".xml";

        /// <summary>
        /// Sentinel component index meaning every component. It is the default port number for
        /// saves and the no-selection index while ClearVif empties the list.
        /// </summary>
        public const int AllComponents = -1;
        /// <summary>
        /// The wrapped document. Every property reads and writes through it, and several getters
        /// return null or -1 while it is null.
        /// </summary>
        private VIF m_VIF = null;

        /// <summary>
        /// Option list whose first entry is always a -1 placeholder. typeName "Port" gives
        /// "&lt;Select Port&gt;" first, and a null or empty typeName gives "&lt;Select Item&gt;".
        /// </summary>
        private class NumericOptionList : ObservableCollection<NumericOption>
        {
            private readonly NumericOption UnselectedOption;

            public NumericOptionList(string typeName, IEnumerable<NumericOption> list)
            {
                UnselectedOption = new NumericOption(-1L,
                    string.Format("<Select {0}>", string.IsNullOrEmpty(typeName) ? "Item" : typeName));
                Add(UnselectedOption);

                foreach (var choice in list)
                    Add(choice);
            }
        }

        /// <summary>
        /// A product type value bound separately from VIF_Product_Type, where -1 means none.
        /// UpdateVifDisplay resets it to -1, and LoadVif does too when the loaded type is -1.
        /// </summary>
        private long m_VIF_Product_Type_Candidate = -1L;


        /// <summary>
        /// OnValueChangedEvent increments this on every field change so bindings on ItemChanged get
        /// a property-changed notification.
        /// </summary>
        private int m_ItemChangedCounter = 0;
        /// <summary>
        /// DoLoadVif resets this to 0 at the start of each load.
        /// </summary>
        private int m_ComponentPageIndex = 0;

        /// <summary>
        /// Builds the four admin text field view models from the VIF's current values. Each uses
        /// IsNonEmptyString as its validator and has a change handler that writes the edited text
        /// back into the wrapped VIF and marks it dirty. The port manager's selection changes are
        /// routed to ComponentSelectionChange.
        /// </summary>
        public VifViewModel(VIF vif)
        {
            m_VIF = vif;

            // VIF_Product_Type_List is static, so each construction replaces the list shared by
            // all instances with a copy of this VIF's options.
            VIF_Product_Type_List = new ObservableCollection<NumericOption>(m_VIF.VifProductTypeOptions);

            // The handler receives the edited view model as sender, and a null Value is stored in
            // the VIF as an empty string.
            m_Vendor_Name_Container = new VIFFieldViewModelContainer(
                new VIFTextViewModel(
                    "Vendor Name",
                    m_VIF.Vendor_Name,
                    IsNonEmptyString,
                    "The vendor that is submitting this VIF.\nIt should be identical to the Vendor Name Field in USB4 DROM if that exists."),
                new EventHandler(
                    MakeTextChangedEventHandler((vif, vm) => { vif.Vendor_Name = (vm as VIFTextViewModel)?.Value ?? string.Empty; }))
            );

            m_Model_Part_Number_Container = new VIFFieldViewModelContainer(
                new VIFTextViewModel(
                    "Model Part Number",
                    m_VIF.Model_Part_Number,
                    IsNonEmptyString,
                    "The name and/or part number for this product.  It should match the value in the Sample Consortium Product Registration Form.  It should be identical to the Model Name Field in USB4 DROM if that exists."),
                new EventHandler(
                    MakeTextChangedEventHandler((vif, vm) => { vif.Model_Part_Number = (vm as VIFTextViewModel)?.Value ?? string.Empty; }))
            );

            m_Product_Revision_Container = new VIFFieldViewModelContainer(
                new VIFTextViewModel(
                    "Product Revision",
                    m_VIF.Product_Revision,
                    IsNonEmptyString,
                    "The revision number of this product.  It should match the value in the Sample Consortium Product Registration Form."),
                new EventHandler(
                    MakeTextChangedEventHandler((vif, vm) => { vif.Product_Revision = (vm as VIFTextViewModel)?.Value ?? string.Empty; }))
            );

            m_TID_Container = new VIFFieldViewModelContainer(
                new VIFTextViewModel(
                    "TID",
                    m_VIF.TID,
                    IsNonEmptyString,
                    "The Test ID number of this product.  Provided by Sample Consortium."),
                new EventHandler(
                    MakeTextChangedEventHandler((vif, vm) => { vif.TID = (vm as VIFTextViewModel)?.Value ?? string.Empty; }))
            );

            // Built after m_VIF is set, because it is given the Components list of the wrapped
            // VIF.
            m_PortManager = new PortManagerViewModel(Components, this);
            m_PortManager.SelectionChangedEvent += ComponentSelectionChange;
        }

        /// <summary>
        /// Validator for text fields. Whitespace-only text counts as empty, so "  " is Invalid and
        /// " a " is Valid. Passing any other field view model type throws.
        /// </summary>
        private static ItemState IsNonEmptyString(VIFFieldViewModel vfvm)
        {
            if (!(vfvm is VIFTextViewModel vm))
                throw (new VIFEditBadArgumentsException());

            if (!string.IsNullOrEmpty(vm.Value) && !string.IsNullOrEmpty(vm.Value.Trim()))
                return ItemState.Valid;

            return ItemState.Invalid;
        }

        /// <summary>
        /// Validator for option fields: only the -1 placeholder option is Invalid.
        /// </summary>
        private static ItemState IsAnythingSelected(VIFFieldViewModel vfvm)
        {
            if (!(vfvm is VIFOptionsViewModel vm))
                throw (new VIFEditBadArgumentsException());

            if (vm.Option.Value != -1L)
                return ItemState.Valid;

            return ItemState.Invalid;
        }

        /// <summary>
        /// All three flags start true for a new editor, and each setter below raises a change
        /// notification.
        /// </summary>
        private bool m_DirtyBit = true;
        private bool m_ClearBit = true;
        private bool m_AtStartup = true;

        /// <summary>
        /// Returns false only when prompts are not suppressed, the editor holds data (ClearBit
        /// false) and the user answers No. A clear editor is overwritten without asking.
        /// </summary>
        private bool ShouldOverwrite(Window parentWindow, string filePath)
        {
            if (!VIFDefs.DebugOptions.SuppressPrompts && !ClearBit &&
                MessageBox.Show(parentWindow, "This will erase all data you have entered.  Are you sure you want to do this?",
                                "Load",
                                MessageBoxButton.YesNo,
                                MessageBoxImage.Question) == MessageBoxResult.No)
            {
                App.Log(string.Format("User chose not to load VIF {0}.", System.IO.Path.GetFileNameWithoutExtension(filePath)), LogLevel.Normal, LogMsgBox.NoShow);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Shows a wait cursor for the whole load and restores it in finally. On success the
        /// display is revalidated, the document is marked clean and not clear, and FileName becomes
        /// the path's name without extension (board.xml becomes board).
        /// </summary>
        public void DoLoadVif(Window parentWindow, string filePath)
        {
            try
            {
                Mouse.OverrideCursor = Cursors.Wait;
                // Reset before the overwrite prompt, so the page index returns to 0 even if the
                // user declines.
                ComponentPageIndex = 0;

                App.Log("Loading Vendor Info File: file name = " + filePath, LogLevel.Normal, LogMsgBox.NoShow);

                // Short-circuit: VIFIO.LoadVif is only attempted after overwriting is allowed.
                // Either a refusal or a false result returns with the flags unchanged.
                if (!ShouldOverwrite(parentWindow, filePath) || !VIFIO.LoadVif(this, filePath))
                    return;

                UpdateVifDisplay();
                DirtyBit = false;
                ClearBit = false;
                FileName = System.IO.Path.GetFileNameWithoutExtension(filePath);
            }
            catch (VIFEditorException ex)
            {
                App.Log("Unable to open file.  " + ex.Message, LogLevel.Normal, LogMsgBox.NoShow);
                MessageBox.Show(ex.Message, "File Open Error");
            }
            catch (Exception ex)
            {
                App.Log(ex, "VIF Load Error", LogLevel.Normal, LogMsgBox.Show);
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
        }

        /// <summary>
        /// Asks for a file with an open dialog filtered to .xml and .txt, then hands the chosen
        /// path to DoLoadVif. Cancelling only logs.
        /// </summary>
        public void UserLoadVif(Window parentWindow)
        {
            try
            {
                App.Log("Loading Vendor Info File...", LogLevel.Verbose, LogMsgBox.NoShow);

                var dialog = new OpenFileDialog { Filter = "Vendor Info Files (*.xml; *.txt)|*.xml;*.txt|All Files (*.*)|*.*" };

                if (dialog.ShowDialog() == false)
                {
                    App.Log("No file opened.", LogLevel.Verbose, LogMsgBox.NoShow);
                    return;
                }

                DoLoadVif(parentWindow, dialog.FileName);
            }
            catch (Exception ex)
            {
                App.Log(ex, LogLevel.Normal, LogMsgBox.NoShow);
            }
        }

        /// <summary>
        /// Tells VIFDefs which component is now active, then revalidates it. The range check skips
        /// validation for AllComponents (-1) or an index past the list, though SwitchToComponent
        /// still receives that index.
        /// </summary>
        private void ComponentSelectionChange(object sender, EventArgs e)
        {
            VIFDefs.SwitchToComponent(SelectedComponentIndex);
            if (SelectedComponentIndex >= 0 && SelectedComponentIndex < Components.Count)
                VIFDefs.ValidateDataBundle(Components[SelectedComponentIndex]);
        }

        /// <summary>
        /// Wraps a field-specific write-back into an event handler that also marks the document
        /// dirty and not clear. The sender is cast to the text view model, so the action gets null
        /// for any other sender.
        /// </summary>
        private EventHandler MakeTextChangedEventHandler(Action<VIF, VIFFieldViewModel> action)
        {
            return (sender, e) =>
            {
                action(m_VIF, sender as VIFTextViewModel);
                UpdateClearDirtyStatus();
            };
        }

        /// <summary>
        /// Same as the text variant, but casts the sender to the option field view model.
        /// </summary>
        private EventHandler MakeOptionChangedEventHandler(Action<VIF, VIFFieldViewModel> action)
        {
            return (sender, e) =>
            {
                action(m_VIF, sender as VIFOptionsViewModel);
                UpdateClearDirtyStatus();
            };
        }

        /// <summary>
        /// Any edit makes the document unsaved and no longer clear.
        /// </summary>
        private void UpdateClearDirtyStatus()
        {
            DirtyBit = true;
            ClearBit = false;
        }

        /// <summary>
        /// Reads -1 while no VIF is wrapped. Setting a different value ends startup mode and marks
        /// the document dirty. Setting the same value does nothing and raises no notification.
        /// </summary>
        public long VIF_Product_Type
        {
            get
            {
                if (m_VIF == null)
                    return -1;

                return m_VIF.VIF_Product_Type;
            }

            set
            {
                if (m_VIF != null && m_VIF.VIF_Product_Type != value)
                {
                    m_VIF.VIF_Product_Type = value;
                    AtStartup = false;
                    DirtyBit = true;
                    RaisePropertyChangedEvent(nameof(VIF_Product_Type));
                }
            }
        }

        /// <summary>
        /// Revalidates every component, moves VIFDefs to the first visible item of its current
        /// component, and drops any candidate product type.
        /// </summary>
        public void UpdateVifDisplay()
        {
            foreach (var component in Components) VIFDefs.ValidateDataBundle(component);

            VIFDefs.GotoFirstVisibleItem(VIFDefs.ComponentIndex);

            VIF_Product_Type_Candidate = -1L;
        }

        public long VIF_Product_Type_Candidate
        {
            get => m_VIF_Product_Type_Candidate;

            set
            {
                m_VIF_Product_Type_Candidate = value;
                RaisePropertyChangedEvent(nameof(VIF_Product_Type_Candidate));
            }
        }

        public int ItemChanged
        {
            get => m_ItemChangedCounter;
            set
            {
                m_ItemChangedCounter = value;
                RaisePropertyChangedEvent(nameof(ItemChanged));
            }
        }


        public int ComponentPageIndex
        {
            get => m_ComponentPageIndex;
            set
            {
                m_ComponentPageIndex = value;
                RaisePropertyChangedEvent(nameof(ComponentPageIndex));
            }
        }


        /// <summary>
        /// Static handler that reaches the active view model through the main window's DataContext,
        /// so a sender needs no reference to this object. It does nothing while no DataContext is
        /// set.
        /// </summary>
        public static void OnValueChangedEvent(object sender, EventArgs e)
        {
            if (App.Current.MainWindow.DataContext == null)
                return;

            ((VifViewModel)App.Current.MainWindow.DataContext).ItemChanged = ((VifViewModel)App.Current.MainWindow.DataContext).ItemChanged + 1;
            ((VifViewModel)App.Current.MainWindow.DataContext).UpdateClearDirtyStatus();
        }

        /// <summary>
        /// The setter raises a notification even when the name is unchanged or no VIF is wrapped,
        /// so bindings always reevaluate.
        /// </summary>
        public string FileName
        {
            get => m_VIF?.FileName;

            set
            {
                if (m_VIF != null && m_VIF.FileName != value)
                    m_VIF.FileName = value;

                RaisePropertyChangedEvent(nameof(FileName));
            }
        }

        /// <summary>
        /// Stores a new VersionNumber constructed from the value rather than the given instance;
        /// AppVersion below does the same.
        /// </summary>
        public VersionNumber SpecVersion
        {
            get => m_VIF?.SpecVersion;

            set
            {
                if (m_VIF != null)
                    m_VIF.SpecVersion = new VersionNumber(value);

                RaisePropertyChangedEvent(nameof(SpecVersion));
            }
        }

        public ApplicationVersion AppVersion
        {
            get => m_VIF?.AppVersion;

            set
            {
                if (m_VIF != null)
                    m_VIF.AppVersion = new ApplicationVersion(value);

                RaisePropertyChangedEvent(nameof(AppVersion));
            }
        }

        /// <summary>
        /// The live collection of the wrapped VIF, so clearing or adding here changes the document
        /// directly. It is null while no VIF is wrapped.
        /// </summary>
        public ObservableCollection<ComponentBundle> Components => m_VIF?.Components;
        

        /// <summary>
        /// The selection has no field of its own; it is the port manager's list box index.
        /// </summary>
        public int SelectedComponentIndex
        {
            get => PortManager.PortListBoxSelectedIndex;
            set => PortManager.PortListBoxSelectedIndex = value;
        }

        /// <summary>
        /// The getter returns null if the container holds a view model that is not a text view
        /// model. The change handler is subscribed only in the container's constructor, on the view
        /// model given there.
        /// </summary>
        public VIFTextViewModel Vendor_Name
        {
            get => m_Vendor_Name_Container.ViewModel as VIFTextViewModel;

            set
            {
                if (m_Vendor_Name_Container != null && m_Vendor_Name_Container.ViewModel != value)
                {
                    m_Vendor_Name_Container.ViewModel = value;
                    RaisePropertyChangedEvent(nameof(Vendor_Name));
                }
            }
        }

        private VIFFieldViewModelContainer m_Vendor_Name_Container;

        /// <summary>
        /// Pairs a field view model with its change handler, subscribing the handler once at
        /// construction. fvm must not be null.
        /// </summary>
        class VIFFieldViewModelContainer
        {
            public VIFFieldViewModel ViewModel { get; set; }
            public VIFFieldViewModelContainer(VIFFieldViewModel fvm, EventHandler handler)
            {
                ViewModel = fvm;
                ViewModel.ValueChangedEvent += handler;
            }
        }

        /// <summary>
        /// Cleared by a successful load, clear or write, and set again by any edit or product-type
        /// change.
        /// </summary>
        public bool DirtyBit
        {
            get => m_DirtyBit;

            set
            {
                m_DirtyBit = value;
                RaisePropertyChangedEvent(nameof(DirtyBit));
            }
        }

        /// <summary>
        /// When true, a load skips the overwrite prompt and DoClear returns at once. Any edit or
        /// load sets it false.
        /// </summary>
        public bool ClearBit
        {
            get => m_ClearBit;
            
            set
            {
                m_ClearBit = value;
                RaisePropertyChangedEvent(nameof(ClearBit));
            }
        }

        /// <summary>
        /// Stays true until the product type changes or a loaded file has a valid product type.
        /// </summary>
        public bool AtStartup
        {
            get => m_AtStartup;

            set
            {
                m_AtStartup = value;
                RaisePropertyChangedEvent(nameof(AtStartup));
            }
        }

        public VIFTextViewModel Model_Part_Number
        {
            get => m_Model_Part_Number_Container.ViewModel as VIFTextViewModel;

            set
            {
                if (m_Model_Part_Number_Container != null && m_Model_Part_Number_Container.ViewModel != value)
                {
                    m_Model_Part_Number_Container.ViewModel = value;
                    RaisePropertyChangedEvent(nameof(Model_Part_Number));
                }
            }
        }
        public VIFTextViewModel Product_Revision
        {
            get => m_Product_Revision_Container.ViewModel as VIFTextViewModel;

            set
            {
                if (m_Product_Revision_Container != null && m_Product_Revision_Container.ViewModel != value)
                {
                    m_Product_Revision_Container.ViewModel = value;
                    RaisePropertyChangedEvent(nameof(Product_Revision));
                }
            }
        }
        public VIFTextViewModel TID
        {
            get => m_TID_Container.ViewModel as VIFTextViewModel;

            set
            {
                if (m_TID_Container != null && m_TID_Container.ViewModel != value)
                {
                    m_TID_Container.ViewModel = value;
                    RaisePropertyChangedEvent(nameof(TID));
                }
            }
        }

        private VIFFieldViewModelContainer m_Model_Part_Number_Container;
        private VIFFieldViewModelContainer m_Product_Revision_Container;
        private VIFFieldViewModelContainer m_TID_Container;

        /// <summary>
        /// Optionally resets the admin fields and file metadata, then empties the component list.
        /// The selection is set to AllComponents before the clear so no index points into the
        /// emptying list. With reinitializeComponent a fresh empty component is added and selected,
        /// so DoClear leaves exactly one component.
        /// </summary>
        public void ClearVif(bool clearGlobalData, bool reinitializeComponent)
        {
            if (clearGlobalData)
                ClearVifGlobalData();

            SelectedComponentIndex = AllComponents;
            Components.Clear();

            if (reinitializeComponent)
            {
                var firstBundle = MakeNewEditorComponent();
                Components.Add(firstBundle);
                SelectedComponentIndex = 0;
            }
        }

        /// <summary>
        /// A new component of the schema with product-level items of its own, emptied: the
        /// document never holds the schema's items, which every read clears and parses into.
        /// </summary>
        private ComponentBundle MakeNewEditorComponent()
        {
            var component = (ComponentBundle)VIFDefs.MakeNewComponent(m_VIF).MakeCopy(CopyLevel.AllCopy, false);
            component.ClearProductLevelFields();
            return component;
        }

        /// <summary>
        /// Static, so it is shared by every instance and replaced by each constructor. It stays
        /// null until the first VifViewModel is built.
        /// </summary>
        public static ObservableCollection<NumericOption> VIF_Product_Type_List { get; private set; } = null;

        public PortManagerViewModel PortManager
        { 
            get => m_PortManager;
            set
            {
                m_PortManager = value;
                RaisePropertyChangedEvent(nameof(PortManager));
            }
        }

        private PortManagerViewModel m_PortManager;

        private void ClearAdminFields()
        {
            Vendor_Name.Value = "";
            Model_Part_Number.Value = "";
            Product_Revision.Value = "";
            TID.Value = "";
        }

        /// <summary>
        /// Resets the product type to -1, empties the shared VIF name and the file name, and stamps
        /// the current spec and application versions.
        /// </summary>
        public void ClearVifGlobalData()
        {
            ClearAdminFields();

            VIF_Product_Type = -1L;
            VIFDefs.VifName = string.Empty;

            FileName = string.Empty;
            SpecVersion = App.AppSpecificationVersion;
            AppVersion = App.ApplicationVersion;
        }
        

        /// <summary>
        /// Clears the editor after optional confirmation, and does nothing when ClearBit is already
        /// true. The wait cursor is set before that check and restored in finally.
        /// </summary>
        public void DoClear(Window parentWindow, bool promptForConfirmation, bool clearGlobalData)
        {
            try
            {
                Mouse.OverrideCursor = Cursors.Wait;

                if (ClearBit)
                    return;

                MessageBoxResult result = MessageBoxResult.Yes;

                if (promptForConfirmation)
                    result = MessageBox.Show(parentWindow, "Are you sure you want to delete all data that you have entered?\n\nThis cannot be undone.",
                                             "Clear VIF",
                                             MessageBoxButton.YesNo,
                                             MessageBoxImage.Question);

                if (result == MessageBoxResult.Yes)
                {
                    App.Log("User has elected to clear all entered data.", LogLevel.Verbose, LogMsgBox.NoShow);
                    ClearVif(clearGlobalData, true);

                    ClearBit = clearGlobalData; // Only really cleared (in terms of individual "bundles") if we cleared the global data (otherwise we'd have to warn them about multiple pages potentially.
                    DirtyBit = false;
                }
             }
            catch (Exception ex)
            {
                App.Log(ex, "Clear VIF Error", LogLevel.Normal, LogMsgBox.Show);
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }

        }

        /// <summary>
        /// Copies a parsed VIF into the wrapped one. A null argument is ignored; otherwise FixInput
        /// is called on the incoming VIF before any of its values are read.
        /// </summary>
        public void LoadVif(VIF newVif)
        {
            if (newVif == null)
                return;

            newVif.FixInput();

            // Startup mode ends here only when the loaded product type is valid, and once ended it
            // stays ended.
            if (AtStartup)
                AtStartup = (!VIF.IsValidVifProductType(newVif.VIF_Product_Type));

            // The current components are detached from the UI before ClearVif empties the list.
            foreach (var component in Components)
                component.DetatchUI();

            if (newVif.VIF_Product_Type == -1L)
                VIF_Product_Type_Candidate = -1L;

            // A failure while clearing or setting the product type is logged, and the copy
            // continues anyway.
            try
            {
                ClearVif(true, false);

                // An invalid product type loads as -1, the unselected value.
                if (VIF.IsValidVifProductType(newVif.VIF_Product_Type))
                    VIF_Product_Type = newVif.VIF_Product_Type;
                else
                    VIF_Product_Type = -1L;
            }
            catch (Exception ex)
            {
                App.Log(ex, LogLevel.Normal, LogMsgBox.NoShow);
            }

            Vendor_Name.Value = newVif.Vendor_Name;
            Model_Part_Number.Value = newVif.Model_Part_Number;
            Product_Revision.Value = newVif.Product_Revision;
            TID.Value = newVif.TID;

            SpecVersion = newVif.SpecVersion;
            AppVersion = newVif.AppVersion;

            FileName = newVif.FileName;
            // The shared VIFDefs name follows the loaded file name.
            VIFDefs.VifName = FileName;

            // The first bundle is copied in full and the rest at component level. Each later
            // bundle is then updated from the first through UpdateProductItems, so three bundles
            // give one AllCopy and two ComponentCopy entries.
            foreach (var bundle in newVif.Components)
            {
                m_VIF.Components.Add((ComponentBundle)bundle.MakeCopy(m_VIF.Components.Count == 0 ? CopyLevel.AllCopy : CopyLevel.ComponentCopy, false));

                if (m_VIF.Components.Count > 1)
                    m_VIF.Components.Last().UpdateProductItems(m_VIF.Components.First());
            }

            // A file with no components still leaves one blank component to edit.
            if (m_VIF.Components.Count == 0)
                m_VIF.Components.Add(MakeNewEditorComponent());

            // The result counts as clean and not clear, with the first component selected.
            ClearBit = false;
            DirtyBit = false;
            SelectedComponentIndex = 0;
        }

        /// <summary>
        /// Writes one text file per component, or only for componentNumber, into a TXT_VIF
        /// sub-directory of the application directory. It first deletes every file already there.
        /// Returns false if the directory cannot be made, any old file remains, or any write fails;
        /// failures are logged rather than thrown.
        /// </summary>
        private bool SaveAsTextFiles(VIF vif, string subDirectory, int componentNumber)
        {
            var success = true;

            try
            {
                // subDirectory "board" gives TXT_VIF.board, and an empty subDirectory gives
                // TXT_VIF.
                var textVifDirName = "TXT_VIF" + (string.IsNullOrEmpty(subDirectory) ? "" : ".") + subDirectory;

                var textVifPath = App.AppDirectory + @"\" + textVifDirName;

                // A plain file with the directory's name blocks creating the directory, so the
                // save stops here.
                if (System.IO.File.Exists(textVifPath))
                {
                    App.Log(string.Format("A file named {0} already exists in the application directory.  Cannot create sub-directory for text-format VIFs.", textVifDirName), LogLevel.Normal, LogMsgBox.NoShow);
                    return false;
                }

                if (!System.IO.Directory.Exists(textVifPath))
                {
                    try
                    {
                        if (!System.IO.Directory.CreateDirectory(textVifPath).Exists)
                        {
                            App.Log(string.Format("Unable to create sub-directory {0} of the application directory for text-format VIFs.", textVifDirName), LogLevel.Normal, LogMsgBox.NoShow);
                            return false;
                        }
                    }
                    catch (Exception ex)
                    {
                        App.Log(ex, LogLevel.Normal, LogMsgBox.NoShow);
                        App.Log(string.Format("Unable to create sub-directory {0} of the application directory for text-format VIFs.", textVifDirName), LogLevel.Normal, LogMsgBox.NoShow);
                        return false;
                    }
                }

                var existingFiles = System.IO.Directory.GetFiles(textVifPath);

                var deleteFilesSuccess = true;

                // Every existing file is removed, not only those for the components being written.
                // A failed delete is logged and the loop goes on.
                foreach (var file in existingFiles)
                {
                    try
                    {
                        App.Log(string.Format("Deleting existing file: {0}", System.IO.Path.GetFileName(file)), LogLevel.Verbose, LogMsgBox.NoShow);
                        System.IO.File.Delete(file);

                        if (System.IO.File.Exists(file))
                        {
                            App.Log(string.Format("Couldn't delete file {0}", file), LogLevel.Normal, LogMsgBox.NoShow);
                            deleteFilesSuccess = false;
                        }
                    }
                    catch (Exception ex)
                    {
                        App.Log(ex, LogLevel.Normal, LogMsgBox.NoShow);
                        App.Log(string.Format("Couldn't delete file {0}", file), LogLevel.Normal, LogMsgBox.NoShow);
                        deleteFilesSuccess = false;
                    }

                }

                if (!deleteFilesSuccess)
                {
                    success = false;
                    App.Log(string.Format("Unable to delete all files in text-format VIF sub-directory {0}.", textVifDirName), LogLevel.Normal, LogMsgBox.NoShow);
                }

                var createFilesSuccess = true;

                // AllComponents writes every component; any other value writes only that index.
                for (int componentIndex = 0; componentIndex < Components.Count; ++componentIndex)
                {
                    if (componentNumber == AllComponents || componentNumber == componentIndex)
                    {
                        // File names come from each component's default name with its port label,
                        // placed under the sub-directory with the .txt extension.
                        var output = GenerateFilePath(VIFDefs.GenerateDefaultComponentName(Components[componentIndex], DefaultNameOnEmpty.FileName, IncludePortLabelInDefaultName.Yes),
                            TextExtension,
                            textVifDirName);

                        try
                        {
                            // The writer reports the path it actually used through filePath, and
                            // that path is the one checked for existence.
                            VIFTextIo.Write(output, VIFDefs.GenerateTextOutput(vif, componentIndex), out var filePath);

                            if (System.IO.File.Exists(filePath))
                            {
                                App.Log(string.Format("Saved text-format VIF to file {0}.", System.IO.Path.GetFileName(filePath)), LogLevel.Verbose, LogMsgBox.NoShow);
                            }
                            else
                            {
                                App.Log(string.Format("Couldn't save text-format VIF to {0}.", filePath), LogLevel.Normal, LogMsgBox.NoShow);
                                createFilesSuccess = false;
                            }
                        }
                        catch (Exception ex)
                        {
                            App.Log(ex, LogLevel.Normal, LogMsgBox.NoShow);
                            App.Log(string.Format("Couldn't save text VIF to {0}.", output), LogLevel.Normal, LogMsgBox.NoShow);
                            createFilesSuccess = false;
                        }
                    }
                }

                if (!createFilesSuccess) success = false;
            }
            catch (Exception ex)
            {
                App.Log(ex, LogLevel.Normal, LogMsgBox.NoShow);
                success = false;
            }

            return success;
        }

        /// <summary>
        /// Builds AppDirectory\[subDirectory\]name+extension by plain concatenation. For example,
        /// name "board" with ".xml" and no subdirectory gives AppDirectory\board.xml.
        /// </summary>
        private string GenerateFilePath(string name, string extension, string subDirectory = "")
        {
            return App.AppDirectory + @"\" + (string.IsNullOrEmpty(subDirectory) ? "" : (subDirectory + @"\")) + name + extension;
        }

        /// <summary>
        /// Same as the overload below, discarding the written path.
        /// </summary>
        public bool WriteToFile(SaveType saveType, string fileName, int portNumber, bool checkValidity)
        {
            return WriteToFile(saveType, fileName, portNumber, checkValidity, out _);
        }

        /// <summary>
        /// Writes the XML file named fileName in the application directory, then the text files.
        /// Returns false if the user declines to save an invalid VIF or the XML write fails; a
        /// text-file failure is only logged. The cursor and log-open mode are undone in finally,
        /// DirtyBit is cleared only on success, and exceptions reach the caller after that cleanup.
        /// </summary>
        public bool WriteToFile(SaveType saveType, string fileName, int portNumber, bool checkValidity, out string outFileName)
        {
            outFileName = null;

            try
            {
                // Validity is confirmed before the wait cursor is set, so the question appears
                // with the normal cursor.
                if (checkValidity == true && !ConfirmSaveInvalid(m_VIF, portNumber))
                    return false;

                Mouse.OverrideCursor = Cursors.Wait;

                // We're only going to log editor messages for this entire transaction
                App.StartLogOpenMode();

                App.Log(string.Format("Writing VIF to {0}.", fileName), LogLevel.Verbose, LogMsgBox.NoShow);

                var filePath = GenerateFilePath(fileName, XmlExtension);

                if (!VIFXmlIo.Write(filePath, VIFXmlIo.GenerateXmlOutput(m_VIF, portNumber), out var failMsg, out var exceptionContext))
                {

                    // Without an exception, the writer may report a failure message as detail. A
                    // colon and that message are appended only when one is given.
                    if (exceptionContext == null)
                    {
                        failMsg = failMsg ?? string.Empty;
                        var colon = string.IsNullOrEmpty(failMsg) ? "." : ":\n\n";
                        App.Log(string.Format("Unable to save VIF to file {0}{1}{2}.", filePath, colon, failMsg), LogLevel.Normal, LogMsgBox.Show);
                    }
                    else
                        App.Log(exceptionContext, "Save VIF", LogLevel.Normal, LogMsgBox.Show);

                    return false;
                }


                App.Log(string.Format("Saved VIF to file {0}.", filePath), LogLevel.Normal, LogMsgBox.NoShow);
                
                // The save name doubles as the sub-directory suffix, so saving as board fills
                // TXT_VIF.board.
                if (!SaveAsTextFiles(m_VIF, fileName, portNumber))
                    App.Log("Unable to save VIF to text files.", LogLevel.Normal, LogMsgBox.NoShow);

                outFileName = filePath;

                // Only a plain Save renames the open document and stamps the current versions; an
                // export leaves them as they are.
                if (saveType == SaveType.Save)
                    UpdateFileName(filePath);
            }
            finally
            {
                App.StopLogOpenMode();
                Mouse.OverrideCursor = null;
            }

            DirtyBit = false;
            return true;
        }

        private void UpdateFileName(string xmlPath)
        {
            FileName = System.IO.Path.GetFileNameWithoutExtension(xmlPath);
            SpecVersion = App.AppSpecificationVersion;
            AppVersion = App.ApplicationVersion;
        }

        /// <summary>
        /// Returns true for a valid VIF without asking. For an invalid one it returns true only if
        /// the user answers Yes.
        /// </summary>
        private bool ConfirmSaveInvalid(VIF vif, int portNumber)
        {
            if (!vif.IsValid(portNumber))
            {
                App.Log("User requests to save an invalid Vendor Info File.", LogLevel.Verbose, LogMsgBox.NoShow);
                if (MessageBox.Show("This Vendor Info File has not been filled out correctly and should not be submitted to Sample Consortium.\n\nDo you wish to save it now as is?",
                                    "Invalid VIF",
                                    MessageBoxButton.YesNo) == MessageBoxResult.No)
                {
                    App.Log("User chose not to save invalid Vendor Info File.", LogLevel.Verbose, LogMsgBox.NoShow);
                    return false;
                }

                App.Log("User chooses to save invalid Vendor Info File.", LogLevel.Verbose, LogMsgBox.NoShow);
            }

            return true;
        }

        /// <summary>
        /// Same as the overload below, discarding the saved path.
        /// </summary>
        public bool DoSave(SaveType saveType, int portNumber = AllComponents)
        {
            return DoSave(saveType, out _, portNumber);
        }

        /// <summary>
        /// Confirms an invalid save, then loops the name dialog until a usable name is chosen. A
        /// name matching a directory lets the user retry or cancel, and an existing file needs Yes
        /// to overwrite; No shows the dialog again. The write skips its own validity check because
        /// it was done here.
        /// </summary>
        public bool DoSave(SaveType saveType, out string savedFileName, int portNumber = AllComponents)
        {
            savedFileName = null;
            var success = false;

            try
            {
                if (!ConfirmSaveInvalid(m_VIF, portNumber))
                    return false;

                var confirmedName = false;
                GetVifName getVifName = null;
                string newName;

                // A fresh dialog and view model are built on each pass through the loop.
                while (!confirmedName)
                {
                    var getVifNameViewModel = new GetVifNameViewModel(portNumber);
                    getVifName = new GetVifName
                        {Owner = Application.Current.MainWindow, DataContext = getVifNameViewModel};

                    if (getVifName.ShowDialog() != true)
                    {
                        App.Log(string.Format("User chooses not to save VIF.", LogLevel.Verbose), LogLevel.Normal, LogMsgBox.NoShow);
                        return false;
                    }

                    string filePath = GenerateFilePath(getVifName.ViewModel.VifName, XmlExtension);

                    if (Directory.Exists(filePath))
                    {
                        var aCancel = MessageBox.Show(Application.Current.MainWindow,
                                                      string.Format("{0} is a directory and cannot be overwritten. Please select another file name.",
                                                                     System.IO.Path.GetFileName(filePath)),
                                                      "Save",
                                                      MessageBoxButton.OKCancel,
                                                      MessageBoxImage.Hand,
                                                      MessageBoxResult.OK);

                        if (aCancel == MessageBoxResult.OK)
                            continue;

                        return false;
                    }

                    if (File.Exists(filePath))
                    {
                        if (MessageBox.Show(Application.Current.MainWindow,
                                            string.Format("{0} already exists. Do you want to overwrite it?",
                                                           System.IO.Path.GetFileName(filePath)),
                                            "Save",
                                            MessageBoxButton.YesNo,
                                            MessageBoxImage.Question,
                                            MessageBoxResult.No) == MessageBoxResult.Yes)
                        {
                            App.Log(string.Format("User chooses to overwrite existing VIF {0}.", filePath), LogLevel.Verbose, LogMsgBox.NoShow);
                            confirmedName = true;
                        }
                    }
                    else
                        confirmedName = true;
                }

                // An empty name returned by the dialog also cancels the save.
                if (!confirmedName || string.IsNullOrEmpty(getVifName?.ViewModel?.VifName))
                    return false;

                newName = getVifName.ViewModel.VifName;

                success = WriteToFile(saveType, newName, portNumber, false, out savedFileName);

                // Only a write that succeeded names the VIF.
                if (success && saveType == SaveType.Save)
                    VIFDefs.VifName = System.IO.Path.GetFileNameWithoutExtension(savedFileName);

                // The confirmation box shows only the file name, not the full path.
                if (success && !VIFDefs.DebugOptions.SuppressPrompts)
                    MessageBox.Show(string.Format("The VIF has been {0} to the folder where this application is located:\n\n Name:\n    {1}",
                                                     saveType == SaveType.Export ? "exported" : "saved",
                                                     System.IO.Path.GetFileName(savedFileName)),
                                    "File Saved");


            }
            catch (Exception ex)
            {
                App.Log(ex, "VIF Save Error", LogLevel.Normal, LogMsgBox.Show);
                return false;
            }

            return success;
        }
    }
}
