/*
 * Backs the port list editor: commands add, delete, reorder, copy, import and export
 * ComponentBundle entries in the observable collection handed in by the owning VifViewModel. Each
 * command that changes the list also moves PortListBoxSelectedIndex and then calls TriggerUpdate
 * on the selected bundle, because changing the selection loses the link to the displayed
 * component. When the bundle at index 0 is deleted or moved, its product-level items are copied
 * into every bundle through ResetProductLevelItems. Edits set the parent's ClearBit false and
 * DirtyBit true, except reordering, which only sets DirtyBit.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Microsoft.Win32;
using System.IO;

namespace XmlVifEditor
{
    public class PortManagerViewModel : ObservableObject
    {
        /// <summary>
        /// Holds the same collection object the parent passed in, so adds and removes here change
        /// the parent's list too.
        /// </summary>
        private ObservableCollection<ComponentBundle> m_PortList;
        private int m_PortListBoxSelectedIndex;
        private VifViewModel m_ParentViewModel;

        public PortManagerViewModel(ObservableCollection<ComponentBundle> ports, VifViewModel parentVM)
        {
            this.m_PortList = ports;
            this.m_ParentViewModel = parentVM;
            this.AddComponent = new RelayCommand(this.DoAddComponent, null);
            this.DeleteComponent = new RelayCommand(this.DoDeleteComponent, this.SelectedIndexIsValid);
            // Enabled only when the slot above the selection exists; at selection 0 the target -1
            // fails IsIndexValid.
            this.MoveUpComponent = new RelayCommand(this.DoMoveUpComponent, b => (this.IsIndexValid(this.PortListBoxSelectedIndex - 1)));
            // Enabled only when the slot below exists; with 3 ports and selection 2 the target 3
            // fails IsIndexValid.
            this.MoveDownComponent = new RelayCommand(this.DoMoveDownComponent, b => (this.IsIndexValid(this.PortListBoxSelectedIndex + 1)));
            this.MakeCopy = new RelayCommand(this.DoMakeCopy, this.SelectedIndexIsValid);
            this.Import = new RelayCommand(this.DoImport, this.SelectedIndexIsValid);
            this.Export = new RelayCommand(this.DoExport, null);
        }

        public ObservableCollection<ComponentBundle> PortList
        {
            get { return m_PortList; }
            // Raises SelectionChangedEvent even though the index is untouched, since the item at
            // that index may now be a different bundle.
            set 
            { 
                this.m_PortList = value;
                this.RaisePropertyChangedEvent("PortList");
                this.OnSelectionChanged(new EventArgs());
            }
        }
        private void OnSelectionChanged(EventArgs e)
        {
            var handler = SelectionChangedEvent;
            handler?.Invoke(this, e);

        }
        public int PortListBoxSelectedIndex
        {
            get { return this.m_PortListBoxSelectedIndex; }
            set 
            { 
                if (m_PortListBoxSelectedIndex != value) //no need to raise this event if there's no real change
                {
                    this.m_PortListBoxSelectedIndex = value;
                    this.RaisePropertyChangedEvent("PortListBoxSelectedIndex");
                    this.OnSelectionChanged(new EventArgs());
                }
            }
        }

        /// <summary>
        /// Raised when the selected index really changes or when the whole list is replaced.
        /// </summary>
        public event EventHandler SelectionChangedEvent;

        public RelayCommand AddComponent
        {
            get;
        }
        public RelayCommand DeleteComponent
        {
            get;
        }
        public RelayCommand MoveUpComponent
        {
            get;
        }
        public RelayCommand MoveDownComponent
        {
            get;
        }
        public RelayCommand Import
        {
            get;
        }
        public RelayCommand Export
        {
            get;
        }
        public RelayCommand MakeCopy
        {
            get;
        }

        /// <summary>
        /// Builds a new bundle from the app-wide VIF, attaches its product validatables, appends it
        /// and selects it.
        /// </summary>
        private void DoAddComponent(object obj)
        {
            ComponentBundle cb = VIFDefs.MakeNewComponent(App.VIF);
            App.VIF.SetProductValidatables(cb);
            this.PortList.Add(cb);
            this.PortListBoxSelectedIndex = this.PortList.Count - 1;

            //because we've changed the selected index, we've lost the pointer to the new component we're displaying (the last one)
            this.PortList[PortListBoxSelectedIndex].TriggerUpdate();

            // Every list edit here clears ClearBit and sets DirtyBit on the parent.
            m_ParentViewModel.ClearBit = false;
            m_ParentViewModel.DirtyBit = true;
        }
        
        /// <summary>
        /// Detaches each bundle's UI, copies source's product-level items into every bundle, then
        /// re-attaches only the selected one; with an invalid selection nothing is re-attached.
        /// </summary>
        private void ResetProductLevelItems(ComponentBundle source)
        {
            foreach (var item in this.PortList)
            {
                item.DetatchUI();
                item.UpdateProductItems(source);
            }

            //now re-attach the new one
            if (SelectedIndexIsValid(null))
            {
                this.PortList[PortListBoxSelectedIndex].TriggerUpdate();
            }
        }

        /// <summary>
        /// Reached only through a command guarded by SelectedIndexIsValid. Trace: three ports with
        /// selection 2 removes index 2 and MakeSafeIndex(2) gives 1; deleting the only port leaves
        /// Count 0, MakeSafeIndex(0) gives -1, then DoAddComponent appends a fresh port and selects
        /// 0.
        /// </summary>
        private void DoDeleteComponent(Object obj)
        {
            //keep track of index because PortList[PortListBoxSelectedIndex].DetachUI() will send it NaN, even though it should be unaffected
            int oldIndex = this.PortListBoxSelectedIndex;
            ComponentBundle sourceComponent = this.PortList[oldIndex];

            this.PortList[oldIndex].DetatchUI();

            this.PortList.RemoveAt(oldIndex); //remove the selected item
            this.PortListBoxSelectedIndex = MakeSafeIndex(oldIndex); //correct out-of-range values

            //if deleted the last one, re-create it
            if (this.PortList.Count == 0)
            {
                DoAddComponent(null); //will do port update etc. for new component
            }
            // Deleting the first port hands its product-level items to the bundles that remain,
            // including a freshly added replacement.
            if (oldIndex == 0)
            {
                ResetProductLevelItems(sourceComponent); 
            }

            // Re-attaches the display to whichever bundle is now selected.
            this.PortList[PortListBoxSelectedIndex].TriggerUpdate();

            m_ParentViewModel.ClearBit = false;
            m_ParentViewModel.DirtyBit = true;
        }

        private bool SelectedIndexIsValid(Object obj)
        {
            return IsIndexValid(this.PortListBoxSelectedIndex);
        }

        private bool IsIndexValid(int index)
        {
            // An empty list makes every index invalid.
            return (index < PortList.Count) && (index >= 0);
        }

        /// <summary>
        /// Clamps into 0..Count-1; on an empty list it returns -1 because the upper clamp runs
        /// last.
        /// </summary>
        private int MakeSafeIndex(int index)
        {
            if (index < 0)
                index = 0;
            if (index >= PortList.Count)
                index = PortList.Count - 1;

            return index;
        }

        /// <summary>
        /// Relies on the move command guards, which allow offset -1 or +1 only when the target
        /// index is valid, so Insert stays in range. Example: ports A, B, C with B selected and
        /// offset +1 give A, C, B with selection 2.
        /// </summary>
        private void ShiftItem(int offset)
        {
            int oldIndex = this.PortListBoxSelectedIndex;

            ComponentBundle tmp = this.PortList[oldIndex];
            this.PortList.RemoveAt(oldIndex);
            this.PortList.Insert(oldIndex + offset, tmp);

            this.PortListBoxSelectedIndex = oldIndex + offset; //to continue to display the same one

            // Only a move down can start at 0, so another bundle becomes first; copying the moved
            // bundle's product-level items to all keeps the shared values unchanged.
            if (oldIndex == 0)
            {
                ResetProductLevelItems(tmp);
            }

            //because we've changed the selected index, we've lost the pointer to the component we're displaying
            this.PortList[this.PortListBoxSelectedIndex].TriggerUpdate();

            // Only DirtyBit is set here; ClearBit keeps its current value.
            m_ParentViewModel.DirtyBit = true;
        }
        private void DoMoveUpComponent(object obj)
        {
            ShiftItem(-1);
        }

        private void DoMoveDownComponent(object obj)
        {
            ShiftItem(+1);
        }

        /// <summary>
        /// Reads each chosen file, parses it as a VIF and collects deep copies of components from
        /// port-product VIFs; empty files, parse failures and non-port VIFs are logged and skipped.
        /// All copies take product-level items from the current first port, or from the first
        /// imported copy when the list was empty, and are then appended.
        /// </summary>
        private void DoImport(object obj)
        {
            try
            {
                // Fixed to false, so prodLvlComponent comes from the existing first port and the
                // per-file lookup below never runs.
                bool maybeImportProdLvl = false;

                App.Log("Importing port into VIF...", LogLevel.Verbose, LogMsgBox.NoShow);

                //Open file dialog box
                OpenFileDialog dlg = new OpenFileDialog
                {
                    Filter = "Vendor Info Files (*.xml; *.txt)|*.xml;*.txt|All Files (*.*)|*.*",
                    Multiselect = true
                };

                // Cancelling or choosing nothing returns before the wait cursor is set; the
                // finally block still clears the override.
                if (dlg.ShowDialog() == false || dlg.FileNames.Count() == 0)
                {
                    App.Log("Nothing imported.", LogLevel.Verbose, LogMsgBox.NoShow);
                    return; //bail out
                }

                //Make hourglass appear while we're thinking...
                Mouse.OverrideCursor = Cursors.Wait;

                // Kept so the first appended port can be selected afterwards, or the old selection
                // restored when nothing was added.
                int oldCount = this.PortList.Count, oldIndex = this.PortListBoxSelectedIndex;

                //list of files which were not port VIFs
                List<string> probIgnored = new List<string>();

                ComponentBundle prodLvlComponent = null; //to keep track of the component whose product level items are shared
                if (!maybeImportProdLvl)
                {
                    prodLvlComponent = (PortList?.Count > 0) ? PortList?[0] : null;
                }

                List<ComponentBundle> importedPorts = new List<ComponentBundle>();

                foreach (string path in dlg.FileNames)
                {
                    string fileContent = File.ReadAllText(path);
                    if (string.IsNullOrEmpty(fileContent))
                    {
                        App.Log(string.Format("Couldn't read contents of Vendor Info File: name = {0}", path), LogLevel.Normal,
                            LogMsgBox.NoShow);
                        continue;
                    }

                    VIF vif = VIFIO.ReadVif(path, fileContent, true, null, false);
                    if (vif == null)
                    {
                        App.Log(string.Format("Attempted to import invalid VIF: {0}", path), LogLevel.Normal, LogMsgBox.NoShow);
                        continue;
                    }

                    if (maybeImportProdLvl && prodLvlComponent == null)
                    {
                        prodLvlComponent = vif.Components?.Count > 0 ? vif.Components[0] : null;
                    }

                    if (vif.VIF_Product_Type !=
                        Value.PortProduct)
                    {
                        App.Log(string.Format("{0} is not the VIF of a port product.", path), LogLevel.Normal,
                            LogMsgBox.NoShow);
                        // Only non-port VIFs are listed for the warning box; unreadable or invalid
                        // files are only logged.
                        probIgnored.Add(System.IO.Path.GetFileName(path));
                    }
                    else if (vif.Components == null || vif.Components.Count == 0)
                    {
                        App.Log($"{path} has no Port components.", LogLevel.Normal, LogMsgBox.NoShow);
                    }
                    else
                    {
                        foreach (var component in vif.Components)
                        {
                            if (component == null)
                                continue;
                            //so deep copy, otherwise all component objects will be same object, and tie UI to id, subscribe to it
                            ComponentBundle toAdd = component.MakeCopy(CopyLevel.ComponentCopy, false) as ComponentBundle;

                            if (toAdd != null)
                            {
                                importedPorts.Add(toAdd);
                            }
                        }
                    }
                } //end Foreach file chosen

                // With an empty port list, the first imported copy supplies the shared
                // product-level items.
                if (prodLvlComponent == null && importedPorts.Count > 0)
                {
                    prodLvlComponent =
                        importedPorts[0];
                }

                if (prodLvlComponent != null)
                {
                    foreach (ComponentBundle cb in importedPorts)
                    {
                        cb?.UpdateProductItems(prodLvlComponent);
                    }
                }

                foreach (ComponentBundle cb in importedPorts)
                {
                    if (cb != null)
                    {
                        PortList.Add(cb);
                    }
                }

                // Validates the last bundle in the list, which is the final imported port when any
                // were added.
                VIFDefs.ValidateDataBundle(this.PortList.Last<ComponentBundle>());

                int newIndex = oldIndex;
                // Example: 2 ports with selection 1, importing 3 gives Count 5 > 2, so newIndex
                // becomes 2, the first new port.
                if (PortList.Count > oldCount) //append it to the end
                {
                    newIndex = oldCount; //then highlight the first one that was added
                }

                if (!IsIndexValid(newIndex)) //otherwise it will throw exception in set/control method call
                {
                    newIndex = PortList.Count > 0 ? 0 : -1; //to keep consistency with rest of program
                }

                this.PortListBoxSelectedIndex = newIndex;

                if (SelectedIndexIsValid(null))
                {
                    VIFDefs.ValidateDataBundle(PortList[this.PortListBoxSelectedIndex]);
                    this.PortList[PortListBoxSelectedIndex].TriggerUpdate();
                }

                m_ParentViewModel.ClearBit = false;
                m_ParentViewModel.DirtyBit = true;


                if (probIgnored.Count > 0)
                {
                    // One file gives "VIF ... was", more give "VIFs ... were".
                    string msg =
                        $"The following VIF{(probIgnored.Count == 1 ? "" : "s")} did not contain ports and {(probIgnored.Count == 1 ? "was" : "were")} not imported:\n";
                    foreach (string s in probIgnored)
                    {
                        msg += $"\n    {s}";
                    }

                    MessageBox.Show(Application.Current.MainWindow, msg, "Invalid VIFs detected.",
                        MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }
            catch (Exception ex)
            {
                // Any exception, such as a file read error, is logged without a message box; a
                // failure inside the file loop happens before any port is appended.
                App.Log(ex, LogLevel.Normal, LogMsgBox.NoShow);
            }
            finally
            {
                // Runs on every exit path, including the early return after a cancelled dialog.
                Mouse.OverrideCursor = null; //restore
            }
        }


        /// <summary>
        /// Hands the selected index to the parent's DoSave and only logs the outcome; it changes
        /// neither the list nor the parent's flags.
        /// </summary>
        private void DoExport(object obj)
        {
            string fullpath;
            if (m_ParentViewModel.DoSave(SaveType.Export, out fullpath, PortListBoxSelectedIndex))
            {
                App.Log($"Exported Port {PortListBoxSelectedIndex} of {m_ParentViewModel.FileName} to {fullpath}.", LogLevel.Verbose, LogMsgBox.NoShow);
            }
            else
            {
                App.Log($"Unable to export Port {PortListBoxSelectedIndex} of {m_ParentViewModel.FileName} to file.", LogLevel.Normal, LogMsgBox.NoShow);
            }
        }


        /// <summary>
        /// Appends a component-level copy of the selected bundle and selects it; the command is
        /// guarded by SelectedIndexIsValid, so the indexer stays in range.
        /// </summary>
        private void DoMakeCopy(object obj)
        {
            this.PortList.Add((ComponentBundle)this.PortList[PortListBoxSelectedIndex].MakeCopy(CopyLevel.ComponentCopy, false));
            this.PortListBoxSelectedIndex = this.PortList.Count - 1;
            this.PortList[PortListBoxSelectedIndex].TriggerUpdate();

            m_ParentViewModel.ClearBit = false;
            m_ParentViewModel.DirtyBit = true;
        }

    }
}
