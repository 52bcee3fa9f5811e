using System;
using System.Windows;
using System.Windows.Controls;

namespace XmlVifEditor
{
    /// <summary>
    /// Interaction logic for DebugOptionsWindow.xaml
    /// </summary>
    public partial class DebugOptionsWindow : Window
    {
        // Options
        private DebugOptions DebugOptions { get; set; }

        /// <summary>
        /// Constructor for the debug options window.
        /// </summary>
        /// <param name="options">Reference to debug options</param>
        public DebugOptionsWindow(DebugOptions options)
        {
            // Set and validate the options
            DebugOptions = options;

            InitializeComponent();

            // Update the checkboxes
            CheckboxShowTabs.IsChecked = DebugOptions.ShowAllTabs;
            CheckboxSuppressPrompts.IsChecked = DebugOptions.SuppressPrompts;
        }

        /// <summary>
        /// Refresh the definition control when showing all tabs is turned off.
        /// </summary>
        /// <param name="sender">Unused</param>
        /// <param name="e">Unused</param>
        private void CheckboxShowTabs_Unchecked(object sender, RoutedEventArgs e)
        {
            DebugOptions.ShowAllTabs = false;
            // Changing the option revalidates the current component so the definition control
            // reflects the new tab visibility.
            VIFDefs.ValidateDataBundle((DataBundle)VIFDefs.GetCurrentComponent());
        }

        /// <summary>
        /// Refresh the definition control when the tabs are displayed.
        /// </summary>
        /// <param name="sender">Unused</param>
        /// <param name="e">Unused</param>
        private void CheckboxShowTabs_Checked(object sender, RoutedEventArgs e)
        {
            DebugOptions.ShowAllTabs = true;
            VIFDefs.ValidateDataBundle((DataBundle)VIFDefs.GetCurrentComponent());
        }

        /// <summary>
        /// Exit the dialog.
        /// </summary>
        /// <param name="sender">Unused</param>
        /// <param name="e">Unused</param>
        private void ButtonOk_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Open the cross-check debugger.
        /// </summary>
        /// <param name="sender">Unused</param>
        /// <param name="e">Unused</param>
        private void ButtonCrossCheck_Click(object sender, RoutedEventArgs e)
        {
            // Failures in the test windows are logged and shown rather than propagated, so the
            // debug window stays open.
            try
            {
                // The owner of this window is cast to MainWindow, so this window must be opened
                // with a MainWindow as its owner or the cast throws and is logged.
                var testWindow = new TestCrossCheck((MainWindow)this.Owner) { Owner = this };
                testWindow.ShowDialog();
            }
            catch (Exception ex)
            {
                App.Log(ex, "Cross-check test failure", LogLevel.Normal, LogMsgBox.Show);
            }
        }

        /// <summary>
        /// Run tests
        /// </summary>
        /// <param name="sender">Unused</param>
        /// <param name="e">Unused</param>
        private void ButtonPassFail_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var testWindow = new TestPassFail() { Owner = this };
                testWindow.ShowDialog();
            }
            catch (Exception ex)
            {
                App.Log(ex, "Pass/Fail test failure", LogLevel.Normal, LogMsgBox.Show);
            }
        }

        /// <summary>
        /// Don't display any dialogs that can be safely suppressed.
        /// </summary>
        /// <param name="sender">Unused</param>
        /// <param name="e">Unused</param>
        private void CheckboxSuppressPrompts_Checked(object sender, RoutedEventArgs e)
        {
            DebugOptions.SuppressPrompts = true;
        }

        /// <summary>
        /// Display all dialogs.
        /// </summary>
        /// <param name="sender">Unused</param>
        /// <param name="e">Unused</param>
        private void CheckboxSuppressPrompts_Unchecked(object sender, RoutedEventArgs e)
        {
            DebugOptions.SuppressPrompts = false;
        }
    }
}
