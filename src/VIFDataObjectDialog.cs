/*
 * Wraps a window, built by the caller, that edits a private copy of a data object; ShowDialog
 * returns true only when the user saves. The window must provide OK and Cancel buttons and may
 * also own a nested list of sub-objects. The copy is validated before display so the controls
 * start with their correct state.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace XmlVifEditor
{
	public class VIFDataObjectDialog
	{
		readonly Window OwnerWindow;


		public DataObject DataObject { get; }

		Window Dialog { get; }

		string ObjectTypeName { get; }

		public VIFDataObjectDialog(Window ownerWindow, DataObject obj, Func<VIFDataObjectDialog, Window> dialogFunc, string objectTypeName)
		{
			OwnerWindow = ownerWindow;
			// The dialog works on a copy, so the caller's object changes only if the caller stores
			// the result after ShowDialog returns true.
			DataObject = obj.MakeCopy(obj.VIF);

			// The window factory receives this wrapper, so it can reach DataObject while building
			// its controls.
			Dialog = dialogFunc(this);
			Dialog.SizeToContent = SizeToContent.WidthAndHeight;
			Dialog.ResizeMode = ResizeMode.NoResize;
			Dialog.Owner = OwnerWindow;

			ObjectTypeName = objectTypeName;

			Dialog.Title = ObjectTypeName + " " + DataObject.DataObjectNumber.ToString();

			// The window must implement IAttachable; its OK and Cancel buttons are made the
			// default and cancel buttons, so Enter and Escape trigger them.
			if (Dialog is IAttachable idialog)
			{
				idialog.AttachControls();

				idialog.CancelButton.Click += ButtonCancel_Click;
				idialog.OkButton.Click += ButtonOk_Click;

				idialog.CancelButton.IsCancel = true;
				idialog.OkButton.IsDefault = true;
			}
			else
			{
				throw new VIFEditBadArgumentsException(ObjectTypeName + " dialog does not implement IAttachable interface.");
			}
			// A window that owns a nested list gets a control set bound to the copied object,
			// after which the copy's control sets are refreshed.
			if(Dialog is IControlSetOwner cso)
			{
				var controlset = cso.InitControlSet(DataObject);
				DataObject.AddControlSet(controlset);
				DataObject.Collections[controlset.DataObjectType].AttachControl(new ControlInterfaceControlSet(controlset.ListBoxDataObjects, controlset.LabelControlSet));
				VIFDefs.UpdateControlSets(DataObject);
			}
			VIFDefs.ValidateDataObject(DataObject);
		}

		private void ButtonCancel_Click(object sender, RoutedEventArgs e)
		{
			DoCancel();
		}

		private void DoCancel()
		{
			Dialog.DialogResult = false;
			Dialog.Close();
		}

		private void ButtonOk_Click(object sender, RoutedEventArgs e)
		{
			DoSave();
		}

		void DoSave()
		{
			var msgResult = MessageBoxResult.Yes;
			// An invalid object raises a Yes/No/Cancel prompt: Yes saves anyway, No closes without
			// saving, and Cancel keeps the dialog open.
			if (!DataObject.IsValid(false))
			{
				msgResult = MessageBox.Show(Dialog, "This " + ObjectTypeName + " has not been filled out correctly.  Do you want to save it anyway?", "Invalid " + ObjectTypeName, MessageBoxButton.YesNoCancel, MessageBoxImage.Exclamation);
			}
			if (msgResult == MessageBoxResult.Cancel)
				return;

			if (msgResult == MessageBoxResult.Yes)
				Dialog.DialogResult = true;
			else
				Dialog.DialogResult = false;
			Dialog.Close();
		}

		public bool? ShowDialog()
		{
			return Dialog.ShowDialog();
		}
	}
}
