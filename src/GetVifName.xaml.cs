/*
 * A dialog window that asks for a VIF file name and expects a GetVifNameViewModel as its data
 * context. Save sets a true dialog result and closes the window, and any close hides the view
 * model's file-name status tooltip.
 */
namespace XmlVifEditor
{
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for GetVifName.xaml
    /// </summary>
    public partial class GetVifName : Window
    {
        /// <summary>
        /// ctor
        /// </summary>
        public GetVifName()
        {
            InitializeComponent();
            // The name box's tooltip is shown relative to the Cancel button; if none is set in
            // XAML, nothing is changed.
            var tooltip = (ToolTip)EditName.ToolTip;
            if (null != tooltip)
            {
                tooltip.PlacementTarget = BtnCancel;
                tooltip.Placement = System.Windows.Controls.Primitives.PlacementMode.Relative;
            }
        }

        public GetVifNameViewModel ViewModel
        {
            get { return DataContext as GetVifNameViewModel; }
        }

        private void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }

        private void WindowVifName_Closing(object sender, CancelEventArgs e)
        {
            // The view model opens this tooltip itself, so it is closed here to keep it from
            // staying on screen after the window is gone.
            ViewModel.FileNameValidStatus.IsOpen = false;
        }
    }
}
