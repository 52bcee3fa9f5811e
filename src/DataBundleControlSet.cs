using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Input;
using System.Windows.Controls;
using System.Collections.Generic;
using System.Linq;

namespace XmlVifEditor
{
    /// <summary>
    /// A DataBundle_ControlSet is a set of controls on a VIFDefinitionControl
    /// that control a particular data bundle. This class encapsulates the
    /// event handlers for adding, editing, deleting, etc. data bundles, and
    /// adds the data bundles to the appropriate validatable bundle in the VIF file.
    /// </summary>
    public class DataBundleControlSet
    {
        private readonly Window OwnerWindow;

        /// <summary>
        /// The label identifying the data bundle type represented by this control set.
        /// </summary>
        public Label LabelControlSet { get; }

        /// <summary>
        /// The listbox control containing the list of data bundles for display, selection, and drag-n-drop.
        /// </summary>
        public ListBox ListBoxDataBundles { get; }

        /// <summary>
        /// The Add button.
        /// </summary>
        public Button AddButton { get; }

        /// <summary>
        /// The Edit button.
        /// </summary>
        public Button EditButton { get; }

        /// <summary>
        /// The Insert button.
        /// </summary>
        public Button InsertButton { get; }

        /// <summary>
        /// The Delete button.
        /// </summary>
        public Button DeleteButton { get; }

        /// <summary>
        /// Returns the tooltip for the list box.
        /// </summary>
        public ValidatableItemToolTip ToolTip { get { return (ValidatableItemToolTip)ListBoxDataBundles.ToolTip; } }

        /// <summary>
        /// The Clear button.
        /// </summary>
        public Button ClearButton { get; }

        /// <summary>
        /// A function that creates a DataBundle_Dialog to edit the bundle.
        /// </summary>
        private Func<VIFDataBundleDialog, Window> MakeDataBundleDialogFunc { get; }

        /// <summary>
        /// A function that takes a DataBundle as an argument and returns its
        /// display string for a selector/list box.
        /// </summary>
        private Func<DataBundle, string> DisplayStringFunc { get; }

        /// <summary>
        /// Brush that sets the default border brush on the ListBoxDataBundles control.
        /// </summary>
        private Brush DefaultBorderBrush { get; }

        /// <summary>
        /// Thickness that sets the default border thickness on the ListBoxDataBundles control.
        /// </summary>
        private Thickness DefaultBorderThickness { get; }

        // Class name used in window titles.
        public string BundleClassName { get; }

        // Plural of the class name used in window titles.
        public string BundleClassNamePlural { get; }

        /// <summary>
        /// The live collection of data bundles respresented by this control set.
        /// </summary>
        public DataBundleCollection Collection { get; set; }

        /// <summary>
        /// The live collection of data bundles respresented by this control set.
        /// </summary>
        private SortedList<int, DataBundle> DataBundles { get { return Collection.Bundles; } set { Collection.Bundles = value; } }

        /// <summary>
        /// The Data Bundle containing the live collection of data bundles respresented by this control set.
        /// </summary>
        public DataBundle ParentBundle { get; set; }

        /// <summary>
        /// The type of data bundle represented by this control set.
        /// </summary>
        public BundleId BundleId { get { return Collection.BundleId; } }

        /// <summary>
        /// The number of the smallest data bundle in the control set (normally 1).
        /// </summary>
        public int InitialBundleNumber { get { return Collection.InitialBundleNumber; } }

        /// <summary>
        /// Constructor for DataBundleControlSet.
        /// </summary>
        /// <param name="scope">DataBundle type being managed by this control set.</param>
        /// <param name="conditional">True if the data bundles are at the component level of the VIF.</param>
        /// <param name="theMainWindow">Reference to the VIFDefinitionControl that manages this control set</param>
        /// <param name="tblblTitle">Reference to the label for this control set</param>
        /// <param name="lstbxItems">Reference to the listbox for managing this control set</param>
        /// <param name="btnAdd">Reference to the Add button</param>
        /// <param name="btnEdit">Reference to the Edit button</param>
        /// <param name="btnInsert">Reference to the Insert button</param>
        /// <param name="btnDelete">Reference to the Delete button</param>
        /// <param name="btnClear">Reference to the Clear button</param>
        /// <param name="fncMakeDlg">Function that returns a VIFDataBundleDialog to add or edit a data bundle</param>
        /// <param name="fncMakeString">Function that returns a string for displaying a data bundle</param>
        /// <param name="_pdController">Reference to a DataBundle that will hold the collection that hosts the new data bundle.</param>
        /// <param name="dialogSubject">Class name of the data bundle in use, used for window titles, etc. (singular)</param>
        /// <param name="bundleClassNamePlural">Plural of above.</param>
        public DataBundleControlSet(BundleId scope, bool conditional, Window theMainWindow, Label tblblTitle, ListBox lstbxItems, Button btnAdd, Button btnEdit,
            Button btnInsert, Button btnDelete, Button btnClear, Func<VIFDataBundleDialog, Window> fncMakeDlg, Func<DataBundle, string> fncMakeString, DataBundle _pdController,
            string dialogSubject, string bundleClassNamePlural = null)
        {
            this.OwnerWindow = theMainWindow;
            this.LabelControlSet = tblblTitle;
            this.ListBoxDataBundles = lstbxItems;
            this.AddButton = btnAdd;
            this.EditButton = btnEdit;
            this.InsertButton = btnInsert;
            this.DeleteButton = btnDelete;
            this.ClearButton = btnClear;
            this.MakeDataBundleDialogFunc = fncMakeDlg;
            this.DisplayStringFunc = fncMakeString;
            this.ParentBundle = _pdController;
            BundleClassName = dialogSubject;
            BundleClassNamePlural = bundleClassNamePlural ?? (BundleClassName + "s");

            // The new collection is built unconditionally but only installed when the parent has
            // none for this bundle id; an existing collection is kept, so reopening a control set
            // over loaded data does not discard its bundles.
            var collections = ParentBundle.GetCollections();
            var newCollection = new DataBundleCollection(scope, conditional, BundleInfo.Settings(scope).AllowedTypes,
                BundleInfo.Settings(scope).ParentType, _pdController);

            if (!collections.ContainsKey(scope))
            {
                ParentBundle.SetDataBundleCollection(newCollection);
            }

            // Always read the collection back from the parent rather than using newCollection, so
            // this control set shares the live instance the parent holds.
            Collection = ParentBundle.Collection(scope);

            // Label
            this.LabelControlSet.Content = this.BundleClassNamePlural;

            // Buttons
            this.AddButton.Click += Add_Click;
            this.EditButton.Click += Edit_Click;
            this.InsertButton.Click += Insert_Click;
            this.DeleteButton.Click += Delete_Click;
            this.ClearButton.Click += Clear_Click;
            AddButton.ToolTip = "Create a new " + BundleClassName + ".";
            EditButton.ToolTip = "Edit the selected " + BundleClassName + ".";
            InsertButton.ToolTip = "Insert a new " + BundleClassName + " prior to the one that is selected.";
            DeleteButton.ToolTip = "Delete the selected " + BundleClassName + ".";
            ClearButton.ToolTip = "Remove all " + BundleClassNamePlural + ".";

            // Listbox
            DefaultBorderBrush = ListBoxDataBundles.BorderBrush;
            DefaultBorderThickness = ListBoxDataBundles.BorderThickness;
            ListBoxDataBundles.SelectionMode = SelectionMode.Single;
            ListBoxDataBundles.MouseDoubleClick += ListBox_MouseDoubleClick;
            ListBoxDataBundles.KeyDown += ListBox_KeyDown;
            ListBoxDataBundles.ItemContainerStyleSelector = new ListBoxItemStyleSelector();
        }

        /// <summary>
        /// Returns the display of a specified data bundle's values.
        /// </summary>
        /// <param name="lineNo">Index of the data bundle</param>
        /// <returns>Data bundle's display string</returns>
        public string GetDisplayString(int lineNo)
        {
            // Create a display string
            return DisplayStringFunc(DataBundles[lineNo]);
        }

        /// <summary>
        /// Update the display of validity and requirement validations for a bundle type that's on a div.
        /// </summary>
        /// <param name="isreq">True if the data bundle in question is required by the given VIF level.</param>
        /// <param name="isvalid">True if the data bundle control set is valid at its current settings.</param>
        public void UpdateControls(bool isreq, bool isvalid)
        {
            // The Add, etc. buttons should be updated in any case
            Enable(isreq);

            // The box label updates if required
            SolidColorBrush newColor = null;

            if (!isreq)
            {
                newColor = AppColors.NotRequired;
            }
            else
            {
                if (isvalid)
                {
                    newColor = AppColors.Good;
                }
                else
                {
                    newColor = AppColors.Bad;
                }
            }

            // Set the label color
            LabelControlSet.Foreground = newColor;

            // Set the listbox colors
            if (isreq && !isvalid)
            {
                ListBoxDataBundles.BorderBrush = AppColors.Bad;
                ListBoxDataBundles.BorderThickness = new Thickness(2.0);
            }
            else
            {
                ListBoxDataBundles.BorderBrush = DefaultBorderBrush;
                ListBoxDataBundles.BorderThickness = DefaultBorderThickness;
            }
        }

        /// <summary>
        /// Update the data bundle control set display.
        /// </summary>
        public void UpdateDisplay()
        {
            int selectedIndex = ListBoxDataBundles.SelectedIndex;

            // Clear all string displays
            ListBoxDataBundles.Items.Clear();

            // Show all data bundles
            int maxIndex = SafeMax(DataBundles);
            // Keys run from InitialBundleNumber up to the highest key; any gap is filled with a
            // fresh bundle so that list position i always maps to key i + InitialBundleNumber,
            // which Edit, Insert and Delete rely on. Example: keys {1, 3} with initial 1 gain a
            // new key 2 and show three rows.
            for (int lineNo = InitialBundleNumber; lineNo <= maxIndex; lineNo++)
            {
                if (!DataBundles.ContainsKey(lineNo))
                {
                    // Setup Data Bundle Validatable
                    DataBundles[lineNo] = new DataBundle(this.BundleId, Collection.ComponentLevel, lineNo, ParentBundle, true);
                    DataBundles[lineNo].AddValidatableItems();
                }

                string s = GetDisplayString(lineNo);
                // Show the string
                var listitem = new ListBoxItem();
                bool isValid = DataBundles[lineNo].IsValid(false);
                listitem.Content = s;
                listitem.Tag = isValid;
                listitem.Foreground = isValid ? AppColors.Good : AppColors.Bad;
                ListBoxDataBundles.Items.Add(listitem);
            }

            // Restore the selection status
            if (selectedIndex < 0 && ListBoxDataBundles.Items.Count > 0)
            {
                ListBoxDataBundles.SelectedIndex = 0;  // Default, first in the list
            }
            else if (selectedIndex >= ListBoxDataBundles.Items.Count)
            {
                ListBoxDataBundles.SelectedIndex = ListBoxDataBundles.Items.Count - 1;
            }
            else
            {
                ListBoxDataBundles.SelectedIndex = selectedIndex;
            }
        }

        /// <summary>
        /// Enable or disable the data bundle control set.
        /// </summary>
        /// <param name="doEnable">True to enable, false to disable.</param>
        public void Enable(bool doEnable = true)
        {
            LabelControlSet.IsEnabled = doEnable;
            ListBoxDataBundles.IsEnabled = doEnable;
            AddButton.IsEnabled = doEnable;
            EditButton.IsEnabled = doEnable;
            InsertButton.IsEnabled = doEnable;
            DeleteButton.IsEnabled = doEnable;
            ClearButton.IsEnabled = doEnable;
        }

        /// <summary>
        /// Returns a new listbox item to serve as a data bundle in the control set.
        /// </summary>
        /// <param name="dataBundle">Data bundle whose display string becomes the content of the listbox item.</param>
        /// <returns>The new listbox item.</returns>
        private ListBoxItem MakeNewListBoxItem(DataBundle dataBundle)
        {
            ListBoxItem retval = new ListBoxItem();
            retval.Content = DisplayStringFunc(dataBundle);
            retval.Tag = true;
            bool isValid = dataBundle.IsValid(false);
            retval.Foreground = isValid ? AppColors.Good : AppColors.Bad;
            return retval;
        }

        /// <summary>
        /// Event handler for the data bundle control's Add button.
        /// </summary>
        /// <param name="sender">The object sending the event (a button)</param>
        /// <param name="e">Event info (unused)</param>
        private void Add_Click(object sender, RoutedEventArgs e)
        {
            Add();
        }

        /// <summary>
        /// Add a data bundle.
        /// </summary>
        public void Add()
        {
            // SafeMax returns InitialBundleNumber - 1 on an empty list, so the first added bundle
            // gets InitialBundleNumber. Example: initial 1, keys {1, 2, 3} gives 4.
            int newIndex = SafeMax(DataBundles) + 1;
            DataBundle newBundle = new DataBundle(this.BundleId, ParentBundle.ComponentLevel, newIndex, ParentBundle, false);
            newBundle.AddValidatableItems();
            var dialog = new VIFDataBundleDialog(OwnerWindow, newBundle, MakeDataBundleDialogFunc, BundleClassName);
            var editedOK = dialog.ShowDialog();
            // ShowDialog returns a nullable bool; only an explicit true commits, so cancel or
            // close leaves the collection untouched.
            if (editedOK == true)
            {
                // Add the new object
                var newDataBundle = dialog.DataBundle.MakeCopy(CopyLevel.AllCopy, false);
                DataBundles.Add(newIndex, newDataBundle);
                var item = MakeNewListBoxItem(newDataBundle);
                ListBoxDataBundles.Items.Add(item);

                if (ListBoxDataBundles.SelectedIndex < 0)
                {
                    ListBoxDataBundles.SelectedIndex = ListBoxDataBundles.Items.Count - 1;
                }

                VIFDefs.ValidateDataBundle(new ValidatableId(BundleId), ParentBundle);
                ParentBundle.TriggerUpdate();
            }
        }

        /// <summary>
        /// Event handler for the data bundle control's Edit button.
        /// </summary>
        /// <param name="sender">The object sending the event (a button)</param>
        /// <param name="e">Event info (unused)</param>
        private void Edit_Click(object sender, RoutedEventArgs e)
        {
            Edit();
        }

        /// <summary>
        /// Edit the currently selected data bundle.
        /// </summary>
        private void Edit()
        {
            if (ListBoxDataBundles.SelectedIndex < 0 || ListBoxDataBundles.SelectedIndex >= ListBoxDataBundles.Items.Count)
            {
                return;
            }

            // List rows are zero-based while bundle keys start at InitialBundleNumber; row 0 maps
            // to key InitialBundleNumber.
            int oldIndex = ListBoxDataBundles.SelectedIndex + InitialBundleNumber;
            // The dialog receives the stored bundle itself; only the copy taken on OK replaces it,
            // so the stored entry is replaced rather than updated in place.
            var dialog = new VIFDataBundleDialog(OwnerWindow, DataBundles[oldIndex], MakeDataBundleDialogFunc, BundleClassName);
            var editedOK = dialog.ShowDialog();
            if (editedOK == true)
            {
                int selectedIndex = ListBoxDataBundles.SelectedIndex;
                ListBoxItem listitem = (ListBoxItem)ListBoxDataBundles.SelectedItem;
                var newDataBundle = dialog.DataBundle.MakeCopy(CopyLevel.AllCopy, false);
                DataBundles[oldIndex] = newDataBundle;
                bool isValid = DataBundles[oldIndex].IsValid(false);
                listitem.Content = DisplayStringFunc(DataBundles[oldIndex]);
                listitem.Tag = true;
                listitem.Foreground = isValid ? AppColors.Good : AppColors.Bad;
                ListBoxDataBundles.SelectedIndex = selectedIndex;

                VIFDefs.ValidateDataBundle(new ValidatableId(BundleId), ParentBundle);
                ParentBundle.TriggerUpdate();
            }
        }

        /// <summary>
        /// Event handler for the data bundle control's Insert button.
        /// </summary>
        /// <param name="sender">The object sending the event (a button)</param>
        /// <param name="e">Event info (unused)</param>
        private void Insert_Click(object sender, RoutedEventArgs e)
        {
            Insert();
        }

        /// <summary>
        /// Insert a new bundle.
        /// </summary>
        private void Insert()
        {
            // An empty list has no selection to insert before, so Insert falls back to Add.
            if (ListBoxDataBundles.Items.Count == 0)
            {
                // Nothing todo but add
                Add();
                return;
            }

            if (ListBoxDataBundles.SelectedIndex < 0 || ListBoxDataBundles.SelectedIndex >= ListBoxDataBundles.Items.Count)
            {
                return;
            }

            // The new bundle takes the key of the selected row and the existing entries from that
            // key upward move up by one.
            int newIndex = ListBoxDataBundles.SelectedIndex + InitialBundleNumber;
            DataBundle newBundle = new DataBundle(this.BundleId, ParentBundle.ComponentLevel, newIndex, ParentBundle, false);
            newBundle.AddValidatableItems();
            var dialog = new VIFDataBundleDialog(OwnerWindow, newBundle, MakeDataBundleDialogFunc, BundleClassName);
            var editedOK = dialog.ShowDialog();
            if (editedOK == true)
            {
                int selectedIndex = ListBoxDataBundles.SelectedIndex;
                var newDataBundle = dialog.DataBundle.MakeCopy(CopyLevel.AllCopy, false);
                // Entries at and above newIndex are shifted up before the new bundle is stored, so
                // the slot at newIndex is written over rather than clashing with an existing key.
                IncrementIndexes(DataBundles, newIndex);
                DataBundles[newIndex] = newDataBundle;
                var item = MakeNewListBoxItem(newDataBundle);
                // Inserting at the selected row pushes the previously selected item down one row.
                ListBoxDataBundles.Items.Insert(ListBoxDataBundles.SelectedIndex, item);

                // Rows after the insertion are refreshed because their bundles were renumbered and
                // their display strings can include the number.
                for (int i = selectedIndex + 1; i < DataBundles.Count; i++)
                {
                    ((ListBoxItem)ListBoxDataBundles.Items[i]).Content = DisplayStringFunc(DataBundles[i + InitialBundleNumber]);
                }

                if (ListBoxDataBundles.Items.Count > 0)
                {
                    ListBoxDataBundles.SelectedIndex = selectedIndex;
                }

                VIFDefs.ValidateDataBundle(new ValidatableId(BundleId), ParentBundle);
                ParentBundle.TriggerUpdate();
            }
        }

        /// <summary>
        /// Get the maximum index currently present, or InitialBundleNumber - 1 if none exist.
        /// </summary>
        /// <param name="slist">The SortedList</param>
        /// <returns>Maximum DataBundle index, or InitialBundleNumber - 1 if none exist.</returns>
        private int SafeMax(SortedList<int, DataBundle> slist)
        {
            if (slist.Count == 0)
            {
                return InitialBundleNumber - 1;
            }

            return slist.Keys.Max();
        }

        /// <summary>
        /// Increments all SortedList indexes from index to the end.
        /// </summary>
        /// <param name="slist">The SortedList ref</param>
        /// <param name="index">The index at which incrementing will start (and go to end)</param>
        private void IncrementIndexes(SortedList<int, DataBundle> slist, int index)
        {
            if (slist.Count == 0)
            {
                return;
            }

            // Reads come from a snapshot while writes go to the live list, so moving key i to i +
            // 1 never reads a value this loop has already overwritten.
            var snapshot = new SortedList<int, DataBundle>(slist);

            // Work from highest index to lowest
            int maxIndex = SafeMax(snapshot);
            // Runs from the highest key down to index; gaps are skipped. Example: keys {1, 2, 3}
            // with index 2 become {1, 3, 4}, key 2 still holding the old entry until the caller
            // overwrites it.
            for (int i = maxIndex; i >= index; i--)
            {
                if (!snapshot.ContainsKey(i))
                {
                    continue;
                }

                // Move it up one
                slist[i + 1] = snapshot[i];
                DataBundle movedBundle = slist[i + 1];
                movedBundle.BundleNumber = movedBundle.BundleNumber + 1;
            }
        }

        /// <summary>
        /// Decrement all indexes until the end.
        /// </summary>
        /// <param name="slist">The SortedList ref</param>
        /// <param name="index">The index at which decrementing will start (and go until the end)</param>
        /// <exception cref="VIFEditBadArgumentsException">Bad index provided</exception>
        private void DecrementIndexes(SortedList<int, DataBundle> slist, int index)
        {
            if (slist.Count == 0)
                // Nothing to do
            {
                return;
            }

            // Validate index
            if (index < InitialBundleNumber || slist.Keys.Max() < index)
            {
                throw new VIFEditBadArgumentsException("Bad index: " + index.ToString() +
                    ". Valid values are 1 to " + SafeMax(slist) + ".");
            }

            // Each entry above the removed one is moved down from a snapshot; the highest key,
            // left duplicated, is removed afterwards. Example: keys {1, 2, 3, 4} deleting 2 gives
            // {1, 2, 3}, with old 3 and 4 renumbered to 2 and 3.
            var snapshot = new SortedList<int, DataBundle>(slist);

            // Work from lowest to highest, i.e. decrement indexes from low to high
            int maxIndex = SafeMax(snapshot);
            for (int i = index; i < maxIndex; i++)
            {
                // Should always be true
                if (!snapshot.ContainsKey(index))
                {
                    throw new VIFEditBadArgumentsException("Data Bundle " + index + " is missing.");
                }

                if (!snapshot.ContainsKey(index + 1))
                {
                    throw new VIFEditBadArgumentsException("Data Bundle " + (index + 1) + " is missing.");
                }

                // Move it down one
                slist[i] = snapshot[i + 1];
                DataBundle movedBundle = slist[i];
                movedBundle.BundleNumber = movedBundle.BundleNumber - 1;
            }

            slist.Remove(SafeMax(snapshot));
        }

        /// <summary>
        /// Event handler for the data bundle control's Delete button.
        /// </summary>
        /// <param name="sender">The object sending the event (a button)</param>
        /// <param name="e">Event info (unused)</param>
        private void Delete_Click(object sender, RoutedEventArgs e)
        {
            Delete();
        }

        /// <summary>
        /// Delete the selected data bundle.
        /// </summary>
        private void Delete()
        {
            int listIndex = ListBoxDataBundles.SelectedIndex;
            if (listIndex < 0 || listIndex >= ListBoxDataBundles.Items.Count)
            {
                return;
            }

            // Remove from list
            ListBoxDataBundles.Items.RemoveAt(listIndex);

            // Decrement all indexes
            int bundleIndex = listIndex + InitialBundleNumber;
            // The list row is removed first, so the loop below counts only remaining rows while
            // DecrementIndexes closes the gap in the keys.
            DecrementIndexes(DataBundles, bundleIndex);

            // Recalculate strings for all entries below this one in the list
            for (int i = listIndex; i < ListBoxDataBundles.Items.Count; i++)
            {
                ((ListBoxItem)ListBoxDataBundles.Items[i]).Content = DisplayStringFunc(DataBundles[i + InitialBundleNumber]);
            }

            // Keep the current selection index, but don't go past end
            if (ListBoxDataBundles.Items.Count > 0)
            {
                if (listIndex >= ListBoxDataBundles.Items.Count)
                {
                    ListBoxDataBundles.SelectedIndex = ListBoxDataBundles.Items.Count - 1;
                }
                else
                    ListBoxDataBundles.SelectedIndex = listIndex;
            }

            VIFDefs.ValidateDataBundle(new ValidatableId(BundleId), ParentBundle);
            ParentBundle.TriggerUpdate();
        }

        /// <summary>
        /// Event handler for the data bundle control's Clear button.
        /// </summary>
        /// <param name="sender">The object sending the event (a button)</param>
        /// <param name="e">Event info (unused)</param>
        private void Clear_Click(object sender, RoutedEventArgs e)
        {
            Clear();
        }

        /// <summary>
        /// Clear the data bundle collection.
        /// </summary>
        public void Clear()
        {
            // An empty collection returns early, so no validation or parent update is triggered
            // when nothing changed.
            if (DataBundles.Count == 0)
            {
                return;
            }

            DataBundles.Clear();
            ListBoxDataBundles.Items.Clear();

            VIFDefs.ValidateDataBundle(new ValidatableId(BundleId), ParentBundle);
            ParentBundle.TriggerUpdate();
        }

        /// <summary>
        /// Event handler for a double click on the listbox (edit handler)
        /// </summary>
        /// <param name="sender">The object sending the event (a button)</param>
        /// <param name="e">Event info (unused)</param>
        private void ListBox_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Double-clicking an empty list starts an Add, since there is nothing to edit.
            if (ListBoxDataBundles.Items.Count == 0)
            {
                Add();
                return;
            }

            Edit();
        }


        /// <summary>
        /// Event handler for a keypress in the listbox
        /// </summary>
        /// <param name="sender">The object sending the event (a button)</param>
        /// <param name="e">Event info (for keypress keys)</param>
        private void ListBox_KeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                // Enter edits and Delete removes the selected entry; other keys pass through
                // unhandled.
                case Key.Enter:
                    Edit();
                    break;

                case Key.Delete:
                    Delete();
                    break;
            }
        }
    }
}
