/*
 * Runs a modal editing dialog over a copy of a DataBundle. The constructor copies the bundle and
 * builds the window through the supplied factory. It wires OK and Cancel through IAttachable,
 * attaches a control set if the window offers one through IControlSetOwner, and then validates the
 * copy. ShowDialog returns the window's result, which is true only after OK is confirmed.
 */
namespace XmlVifEditor
{
    using System;
    using System.Windows;

    public class VIFDataBundleDialog
    {
        private readonly Window OwnerWindow;

        public DataBundle DataBundle { get; }

        private Window Dialog { get; }

        private string BundleTypeName { get; }

        public VIFDataBundleDialog(Window ownerWindow, DataBundle dataBundle, Func<VIFDataBundleDialog, Window> dialogFunc, string bundleTypeName)
        {
            OwnerWindow = ownerWindow;
            // The dialog edits the bundle returned by MakeCopy, not the one passed in.
            this.DataBundle = dataBundle.MakeCopy(CopyLevel.AllCopy, false);

            // The factory receives this instance before BundleTypeName, Title, Owner and the
            // button handlers are set, so it cannot rely on them yet.
            Dialog = dialogFunc(this);
            Dialog.SizeToContent = SizeToContent.WidthAndHeight;
            Dialog.ResizeMode = ResizeMode.NoResize;
            Dialog.Owner = OwnerWindow;

            BundleTypeName = bundleTypeName;
            Dialog.Title = bundleTypeName + " " + this.DataBundle.BundleNumber;

            // IAttachable is required because it supplies the OK and Cancel buttons that set
            // DialogResult. IsCancel and IsDefault also map the Escape and Enter keys onto those
            // buttons.
            if (Dialog is IAttachable attachable)
            {
                attachable.AttachControls();
                attachable.CancelButton.Click += this.ButtonCancel_Click;
                attachable.OkButton.Click += this.ButtonOk_Click;

                attachable.CancelButton.IsCancel = true;
                attachable.OkButton.IsDefault = true;
            }
            else
            {
                throw new VIFEditBadArgumentsException(bundleTypeName + " dialog does not implement IAttachable interface.");
            }

            // The control set is optional. When present, it is registered on the bundle and its
            // list box and label are attached to the bundle collection with the same id before the
            // control sets are refreshed.
            if ((Dialog is IControlSetOwner controlSetOwner))
            {
                var controls = controlSetOwner.InitControlSet(this.DataBundle);
                this.DataBundle.AddControlSet(controls);

                var dataBundleCollection = this.DataBundle.Collection(controls.BundleId);
                dataBundleCollection.AttachControl(new ControlInterfaceControlSet(controls.ListBoxDataBundles, controls.LabelControlSet));

                VIFDefs.UpdateControlSets(this.DataBundle);
            }

            VIFDefs.ValidateDataBundle(this.DataBundle);
        }

        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DoCancel();
        }

        private void DoCancel()
        {
            Dialog.DialogResult = false;
            Dialog.Close();
        }

        private void ButtonOk_Click(object sender, RoutedEventArgs e)
        {
            this.DoSave();
        }

        /// <summary>
        /// A valid bundle closes with true without asking. For an invalid one, Yes closes with
        /// true, No closes with false, and Cancel keeps the dialog open for more editing.
        /// </summary>
        private void DoSave()
        {
            var result = MessageBoxResult.Yes;
            if (!this.DataBundle.IsValid(false))
            {
                result = MessageBox.Show(Dialog, "This " + BundleTypeName + " has not been filled out correctly.  Do you want to save it anyway?", "Invalid " + BundleTypeName, MessageBoxButton.YesNoCancel, MessageBoxImage.Warning);
            }

            if (result == MessageBoxResult.Cancel)
            {
                return;
            }

            if (result == MessageBoxResult.Yes)
            {
                Dialog.DialogResult = true;
            }
            else
            {
                Dialog.DialogResult = false;
            }

            Dialog.Close();
        }

        public bool? ShowDialog()
        {
            return Dialog.ShowDialog();
        }
    }
}
