/*
 * Binds one list box, its label and five buttons to a parent object's collection of data objects.
 * The collection keys run 1, 2, 3… in a sorted list, and the list box shows them at 0-based
 * positions, so row i maps to key i + 1. Add, Edit and Insert open a VIFDataObjectDialog and store
 * a fresh copy only when it returns true. Delete and Clear change the collection directly. After
 * each change the keys are closed up and renumbered, the affected rows are redrawn, the collection
 * is revalidated on the parent, and the parent is told to update.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Collections;
using System.Collections.Generic;
using Microsoft.Win32;

namespace XmlVifEditor
{
	public class DataObjectControlSet
	{
		readonly Window OwnerWindow;

		public Label LabelControlSet { get; }


		public ListBox ListBoxDataObjects { get; }
		public Button AddButton { get; }
		public Button EditButton { get; }
		public Button InsertButton { get; }
		public Button DeleteButton { get; }
		public Button ClearButton { get; }

		/// <summary>
		/// Builds the window used inside each dialog; it is passed through to VIFDataObjectDialog,
		/// which calls it with itself.
		/// </summary>
		Func<VIFDataObjectDialog, Window> MakeDataObjectDialogFunc { get; }
		/// <summary>
		/// Produces a row's text; after insert and delete it is called again for the shifted rows,
		/// since their objects were renumbered.
		/// </summary>
		Func<DataObject, string> DisplayStringFunc { get; }
		/// <summary>
		/// Captured at construction so UpdateControls can restore the border after flagging the
		/// list as invalid.
		/// </summary>
		Brush DefaultBorderBrush { get; }
		Thickness DefaultBorderThickness { get; }
		public string ObjectClassName { get; }
		public string ObjectClassNamePlural { get; }

		public ValidatableItemToolTip ToolTip { get { return (ValidatableItemToolTip)ListBoxDataObjects.ToolTip; } }

		public DataObjectCollection Collection { get; set; }
		/// <summary>
		/// The key is the 1-based object number; reads and writes go straight to the parent's
		/// collection, so changes here are visible wherever that collection is used.
		/// </summary>
		SortedList<int, DataObject> DataObjects { get { return Collection.DataObjects; } set { Collection.DataObjects = value; } }
		public DataObject ParentObject { get; set; }
		public DataObjectType DataObjectType { get { return Collection.Type; } }

		public DataObjectControlSet(DataObjectType dataObjectType,
									Window ownerWindow,
									Label labelControlSet,
									ListBox listBoxDataObjects,
									Button addButton,
									Button editButton,
									Button insertButton,
									Button deleteButton,
									Button clearButton,
									Func<VIFDataObjectDialog, Window> makeDataObjectDialogFunc,
									Func<DataObject, string> displayStringFunc,
									DataObject parentObject,
									string objectClassName,
									string objectClassNamePlural = null
									)
		{
			OwnerWindow = ownerWindow;

			LabelControlSet = labelControlSet;

			ListBoxDataObjects = listBoxDataObjects;
			AddButton = addButton;
			EditButton = editButton;
			InsertButton = insertButton;
			DeleteButton = deleteButton;
			ClearButton = clearButton;

			MakeDataObjectDialogFunc = makeDataObjectDialogFunc;
			DisplayStringFunc = displayStringFunc;

			ParentObject = parentObject;

			ObjectClassName = objectClassName;
			// Without an explicit plural, an "s" is appended, so "Item" becomes "Items".
			ObjectClassNamePlural = (objectClassNamePlural == null) ? ObjectClassName + ("s") : objectClassNamePlural;

			// Creates the parent's collection for this type on first use, with the allowed types
			// from VIFDefs; parentObject must not be null.
			if (!ParentObject.Collections.ContainsKey(dataObjectType))
				ParentObject.Collections[dataObjectType] = new DataObjectCollection(dataObjectType, VIFDefs.CollectionAllowedTypes[dataObjectType], parentObject);

			Collection = ParentObject.Collections[dataObjectType];

			LabelControlSet.Content = ObjectClassNamePlural;

			AddButton.Click += Add_Click;
			EditButton.Click += Edit_Click;
			InsertButton.Click += Insert_Click;
			DeleteButton.Click += Delete_Click;
			ClearButton.Click += Clear_Click;

			AddButton.ToolTip = "Create a new " + ObjectClassName + ".";
			EditButton.ToolTip = "Edit the selected " + ObjectClassName + ".";
			InsertButton.ToolTip = "Insert a new " + ObjectClassName + " prior to the one that is selected.";
			DeleteButton.ToolTip = "Delete the selected " + ObjectClassName + ".";
			ClearButton.ToolTip = "Remove all " + ObjectClassNamePlural + ".";
			DefaultBorderBrush = ListBoxDataObjects.BorderBrush;
			DefaultBorderThickness = ListBoxDataObjects.BorderThickness;

			ListBoxDataObjects.SelectionMode = SelectionMode.Single;


			ListBoxDataObjects.MouseDoubleClick += ListBox_MouseDoubleClick;
			ListBoxDataObjects.KeyDown += ListBox_KeyDown;

			ListBoxDataObjects.ItemContainerStyleSelector = new ListBoxItemStyleSelector();

		}


		/// <summary>
		/// Takes a 0-based row number, so row 0 reads key 1; a missing key throws
		/// KeyNotFoundException.
		/// </summary>
		public string GetDisplayString(int lineNo)
		{
			return DisplayStringFunc(DataObjects[lineNo + 1]);
		}

		public void UpdateControls(bool isreq, bool isvalid)
		{
			// A collection that is not required disables all controls. The label takes the
			// not-required, good or bad colour, and only a required but invalid collection gets
			// the 2-pixel bad-coloured border.
			Enable(isreq);
			SolidColorBrush color = null;
			if (!isreq)
				color = AppColors.NotRequired;
			else if (isvalid)
				color = AppColors.Good;
			else
				color = AppColors.Bad;

			LabelControlSet.Foreground = color;

			if(isreq && !isvalid)
			{
				ListBoxDataObjects.BorderBrush = AppColors.Bad;
				ListBoxDataObjects.BorderThickness = new System.Windows.Thickness(2);
			}
			else
			{ 
				ListBoxDataObjects.BorderBrush = DefaultBorderBrush;
				ListBoxDataObjects.BorderThickness = DefaultBorderThickness;
			}
		}

		public void UpdateDisplay()
		{
			// Rebuilds every row from scratch; the old selection is remembered so it can be
			// restored or clamped afterwards.
			int oldIndex = ListBoxDataObjects.SelectedIndex;
			ListBoxDataObjects.Items.Clear();

			// Walks every key from 1 to the highest and creates an empty object for any gap: keys
			// {1, 3} gain a new object at key 2, giving three rows.
			int count = SafeMax(DataObjects);

			for (int i = 1; i <= count; i++)
			{
				if (!DataObjects.ContainsKey(i))
				{
					DataObjects[i] = new DataObject(DataObjectType, i, ParentObject);
					DataObjects[i].AddValidatableItems();
				}

				var dostr = GetDisplayString(i - 1);
				var isvalid = DataObjects[i].IsValid(false);
				var lbitem = new ListBoxItem() { Content = dostr, Tag = isvalid, Foreground = isvalid?AppColors.Good:AppColors.Bad };

				ListBoxDataObjects.Items.Add(lbitem);
			}
			// With no prior selection the first row is selected, and a selection past the new end
			// moves to the last row; an empty list stays at -1.
			if (oldIndex < 0 && ListBoxDataObjects.Items.Count > 0)
				ListBoxDataObjects.SelectedIndex = 0;
			else if (oldIndex >= ListBoxDataObjects.Items.Count)
				ListBoxDataObjects.SelectedIndex = ListBoxDataObjects.Items.Count - 1;
			else
				ListBoxDataObjects.SelectedIndex = oldIndex;
		}

		public void Enable(bool doEnable = true)
		{
			LabelControlSet.IsEnabled = doEnable;
			ListBoxDataObjects.IsEnabled = doEnable;
			AddButton.IsEnabled = doEnable;
			EditButton.IsEnabled = doEnable;
			InsertButton.IsEnabled = doEnable;
			DeleteButton.IsEnabled = doEnable;
			ClearButton.IsEnabled = doEnable;
		}

		ListBoxItem MakeNewListBoxItem(DataObject dataObject)
		{
			var dostr = DisplayStringFunc(dataObject);

			var toReturn = new ListBoxItem() { Content = dostr, Tag = true };

			// Validity is checked without producing diagnostics, only to pick the row colour.
			var isvalid = dataObject.IsValid(false);

			toReturn.Foreground = isvalid ? AppColors.Good : AppColors.Bad;

			return toReturn;
		}

		private void Add_Click(object sender, RoutedEventArgs e)
		{
			Add();
		}

		

		public void Add()
		{
			// The new object's number is one past the highest key (1 for an empty list); the
			// dialog edits its own copy, so nothing is stored on cancel.
			var newObj = new DataObject(DataObjectType, SafeMax(DataObjects) + 1, ParentObject);
			newObj.AddValidatableItems();
			var dialog = new VIFDataObjectDialog(OwnerWindow, newObj, MakeDataObjectDialogFunc, ObjectClassName);

			if (dialog.ShowDialog() == true)
			{
				// Stores a further copy of the dialog's object under the next key, keeping the new
				// row and its key aligned.
				var dataObject = dialog.DataObject.MakeCopy(dialog.DataObject.VIF);

				DataObjects.Add(SafeMax(DataObjects) + 1, dataObject);
				ListBoxItem newitem = MakeNewListBoxItem(dataObject);
				ListBoxDataObjects.Items.Add(newitem);
				// The new row is selected only when nothing was selected; an existing selection is
				// kept.
				if (ListBoxDataObjects.SelectedIndex < 0)
				{
					ListBoxDataObjects.SelectedIndex = ListBoxDataObjects.Items.Count - 1;
				}

				// Revalidates the whole collection on the parent and then notifies it; every other
				// editing operation ends the same way.
				VIFDefs.ValidateDataObject(new ValidatableId(Collection.Type), ParentObject);
				ParentObject.TriggerUpdate();
			}
		}

		private void Edit_Click(object sender, RoutedEventArgs e)
		{
			Edit();
		}

		private void Edit()
		{
			if (ListBoxDataObjects.SelectedIndex < 0 || ListBoxDataObjects.SelectedIndex >= ListBoxDataObjects.Items.Count)
				return;

			// The stored object is handed over; the dialog copies it, so cancelling leaves it
			// untouched.
			var dialog = new VIFDataObjectDialog(OwnerWindow, DataObjects[ListBoxDataObjects.SelectedIndex + 1], MakeDataObjectDialogFunc, ObjectClassName);

			if (dialog.ShowDialog() == true)
			{
				var selIndex = ListBoxDataObjects.SelectedIndex;
				var selitem = (ListBoxItem)ListBoxDataObjects.SelectedItem;
				// Replaces the stored object at the same key with a copy of the edited one, then
				// rewrites the selected row in place.
				DataObjects[ListBoxDataObjects.SelectedIndex + 1] = dialog.DataObject.MakeCopy(dialog.DataObject.VIF);
				var isvalid = DataObjects[ListBoxDataObjects.SelectedIndex + 1].IsValid(false);
				selitem.Content = DisplayStringFunc(DataObjects[ListBoxDataObjects.SelectedIndex + 1]);
				selitem.Tag = true;
				selitem.Foreground = (isvalid) ? AppColors.Good : AppColors.Bad;
				ListBoxDataObjects.SelectedIndex = selIndex;

				VIFDefs.ValidateDataObject(new ValidatableId(Collection.Type), ParentObject);
				ParentObject.TriggerUpdate();
			}
		}

		private void Insert_Click(object sender, RoutedEventArgs e)
		{
			Insert();
		}

		private void Insert()
		{
			// An empty list has nothing to insert before, so Insert falls back to Add.
			if (ListBoxDataObjects.Items.Count == 0)
			{
				Add();
				return;
			}
			if (ListBoxDataObjects.SelectedIndex < 0 || ListBoxDataObjects.SelectedIndex >= ListBoxDataObjects.Items.Count)
				return;

			// The new object takes the selected row's number, because it will occupy that key.
			var newObj = new DataObject(DataObjectType, ListBoxDataObjects.SelectedIndex + 1, ParentObject);
			newObj.AddValidatableItems();
			var dialog = new VIFDataObjectDialog(OwnerWindow, newObj, MakeDataObjectDialogFunc, ObjectClassName);

			if (dialog.ShowDialog() == true)
			{
				var selIndex = ListBoxDataObjects.SelectedIndex;
				var dataObject = dialog.DataObject.MakeCopy(dialog.DataObject.VIF);
				// Shifts keys above selIndex up by one and frees key selIndex + 1. Example: with
				// keys 1–3 and row 1 selected, 3 moves to 4 and 2 moves to 3, then the new object
				// goes into key 2.
				IncrementIndexes(DataObjects, selIndex);
				DataObjects[selIndex + 1] = dataObject;
				
				ListBoxItem newitem = MakeNewListBoxItem(dataObject);
				// The row goes in at the selected position and pushes the old row down; the loop
				// then redraws the shifted rows, whose numbers grew by one.
				ListBoxDataObjects.Items.Insert(ListBoxDataObjects.SelectedIndex, newitem);

				for (int i = selIndex + 1; i < DataObjects.Count; i++)
				{
					var lbitem = (ListBoxItem)ListBoxDataObjects.Items[i];
					lbitem.Content = DisplayStringFunc(DataObjects[i + 1]);
				}
				if (ListBoxDataObjects.Items.Count > 0)
				{
					ListBoxDataObjects.SelectedIndex = selIndex;
				}
				VIFDefs.ValidateDataObject(new ValidatableId(Collection.Type), ParentObject);
				ParentObject.TriggerUpdate();
			}
		}


		/// <summary>
		/// Returns the highest key, or 0 for an empty list, so that max + 1 gives 1.
		/// </summary>
		static int SafeMax(SortedList<int, DataObject> slist)
		{
			return (slist.Count > 0) ? slist.Keys.Max() : 0;
		}

		/// <summary>
		/// Moves each entry whose key is greater than index up by one, starting from the highest
		/// key and reading from a copy, so no entry is overwritten before it moves. Each moved
		/// object's DataObjectNumber grows by one. Key index + 1 still holds the same object as
		/// index + 2 until the caller overwrites it.
		/// </summary>
		static void IncrementIndexes(SortedList<int, DataObject> slist, int index)
		{
			var copy = new SortedList<int, DataObject>(slist);

			for (int i = SafeMax(copy); i > index; i--)
			{
				if (copy.ContainsKey(i))
				{
					slist[i + 1] = copy[i];
					slist[i + 1].DataObjectNumber = slist[i + 1].DataObjectNumber + 1;
				}
			}
		}
		/// <summary>
		/// Removes a 1-based key by moving each later entry down one and dropping the highest key,
		/// lowering each moved object's DataObjectNumber. Example: keys 1–4 with index 2 give 2←3
		/// and 3←4, then key 4 is removed. An index below 1 or above the count throws.
		/// </summary>
		static void DecrementIndexes(SortedList<int, DataObject> slist, int index)
		{
			if (index < 1 || slist.Count < index)
				throw new VIFEditBadArgumentsException("Bad index: " + index.ToString() + ". Valid values are 1 to " + SafeMax(slist) + ".");
			var copy = new SortedList<int, DataObject>(slist);

			for (int i = index; i < SafeMax(copy); i++)
			{
				if (copy.ContainsKey(index) == false)
					throw new VIFEditBadArgumentsException("Data Object " + index.ToString() + " is missing.");
				else if (copy.ContainsKey(index + 1) == false)
					throw new VIFEditBadArgumentsException("Data Object " + (index + 1).ToString() + " is missing.");

				slist[i] = copy[i + 1];
				slist[i].DataObjectNumber -= 1;
			}

			slist.Remove(SafeMax(copy));
		}

		private void Delete_Click(object sender, RoutedEventArgs e)
		{
			Delete();
		}

		private void Delete()
		{
			int removeIndex = ListBoxDataObjects.SelectedIndex;

			if (removeIndex < 0 || removeIndex >= ListBoxDataObjects.Items.Count)
				return;

			// Removes the row first, then closes the key gap; the 0-based row needs + 1 to become
			// its key.
			ListBoxDataObjects.Items.RemoveAt(removeIndex);
			DecrementIndexes(DataObjects, removeIndex + 1);

			// Rows after the removed one were renumbered, so their text is rebuilt.
			for (int i = removeIndex; i < ListBoxDataObjects.Items.Count; i++)
			{
				var lbitem = (ListBoxItem)ListBoxDataObjects.Items[i];
				lbitem.Content = DisplayStringFunc(DataObjects[i + 1]);
			}

			// The selection stays at the same position, or moves to the new last row when the last
			// row was removed; an empty list keeps no selection.
			if (ListBoxDataObjects.Items.Count > 0)
			{
				if (removeIndex >= ListBoxDataObjects.Items.Count)
					ListBoxDataObjects.SelectedIndex = ListBoxDataObjects.Items.Count - 1;
				else
					ListBoxDataObjects.SelectedIndex = removeIndex;
			}
			VIFDefs.ValidateDataObject(new ValidatableId(Collection.Type), ParentObject);
			ParentObject.TriggerUpdate();
		}

		private void Clear_Click(object sender, RoutedEventArgs e)
		{
			Clear();
		}

		public void Clear()
		{
			// An already empty collection returns early, which skips revalidation and the parent
			// update.
			if (DataObjects.Count == 0)
				return;

			DataObjects.Clear();
			ListBoxDataObjects.Items.Clear();

			VIFDefs.ValidateDataObject(new ValidatableId(Collection.Type), ParentObject);
			ParentObject.TriggerUpdate();
		}

		void ListBox_MouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			// Double-clicking an empty list adds an object; otherwise the selected object is
			// edited, and nothing happens if no row is selected.
			if (ListBoxDataObjects.Items.Count == 0)
			{
				Add();
				return;
			}
			Edit();
		}

		private void ListBox_KeyDown(object sender, KeyEventArgs e)
		{
			// Enter edits the selected object and Delete removes it; other keys are left to the
			// list box.
			switch (e.Key)
			{
				case Key.Return:
					Edit();
					break;
				case Key.Delete:
					Delete();
					break;
			}
		}

	}
}
