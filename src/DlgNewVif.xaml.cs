/*
 * Modal dialog in which the user picks the product type for a new VIF; its DataContext view model
 * holds the option list and the selected index. The Create button and a double-click both go
 * through MakeNewVif, which closes the window only for a valid product type and otherwise shows an
 * error. Window_Closing turns ExitByCancel into DialogResult. Because the flag starts true,
 * closing by any route other than a validated create counts as a cancel.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Collections.ObjectModel;
using System.Windows.Input;

namespace XmlVifEditor
{
  // This dialog box is used to select the Device type that the new VIF will be built for.
  public partial class DlgNewVIF : Window
  {
    public DlgNewVIFViewModel Types
    {
      get { return (DlgNewVIFViewModel)GetValue(TypesProperty); }
      set { SetValue(TypesProperty, value); }
    }

    // Using a DependencyProperty as the backing store for Types.  This enables animation, styling, binding, etc...
    public static readonly DependencyProperty TypesProperty =
      DependencyProperty.Register(nameof(Types), typeof(DlgNewVIFViewModel), typeof(DlgNewVIF));

    public DlgNewVIFViewModel ViewModel
    {
      // Returns null when DataContext is not a DlgNewVIFViewModel.
      get => DataContext as DlgNewVIFViewModel;
      set => DataContext = value;
    }

    // Whether the dialog is closed without creating a new VIF.
    public bool ExitByCancel { get; private set; } = true;

    public DlgNewVIF()
    {

      InitializeComponent();
    }

    private void BtnCreate_Click(Object sender, RoutedEventArgs e)
    {
      this.MakeNewVif();
    }

    private void VifProductType_MouseDoubleClick(Object sender, MouseButtonEventArgs e)
    {
      this.MakeNewVif();
    }

    private void MakeNewVif()
    {
      if (VIF.IsValidVifProductType(ViewModel.ProductTypeIndex))
      {
        // The flag must be cleared before Close, because Close raises Closing, which reads it to
        // choose the dialog result.
        ExitByCancel = false;
        this.Close();
      }
      else
      {
        MessageBox.Show(this, "You must select a product type in order to generate a new Vendor Info File.",
            "Create VIF Error", MessageBoxButton.OK, MessageBoxImage.Error);
      }
    }

    private void Window_Closing(Object sender, System.ComponentModel.CancelEventArgs e)
    {
      if (ExitByCancel)
      {
        // Setting DialogResult requires that the window was opened with ShowDialog.
        DialogResult = false;
        e.Cancel = false;

        ExitByCancel = true; // Reset this in case it is called repeatedly.
      }
      else
      {
        // The selection is checked again here, and the close is cancelled if the index is not a
        // valid product type.
        if (!VIF.IsValidVifProductType(ViewModel.ProductTypeIndex))
        {
          MessageBox.Show(this, "You must select a product type in order to generate a new Vendor Info File.",
              "Create VIF Error", MessageBoxButton.OK, MessageBoxImage.Error);
          e.Cancel = true;
        }
        else
        {
          e.Cancel = false;
          ExitByCancel = false;
          DialogResult = true;
        }
      }
    }


    private void ButtonCancel_Click(Object sender, RoutedEventArgs e)
    {
      // Forces the cancel path so Closing reports DialogResult false.
      ExitByCancel = true;
      this.Close();
    }
  }

  // View model holding the selectable product types of the new VIF dialog.
  public class DlgNewVIFViewModel : ObservableObject
  {
    private ObservableCollection<NumericOption> m_ProductTypes;

    /// <summary>
    /// The selection starts at -1 and is set back to -1 by the constructor.
    /// </summary>
    private int m_ProductTypeIndex = -1;

    public event EventHandler SelectionChangedEvent;

    public int ProductTypeIndex
    {
      get { return m_ProductTypeIndex; }
      set
      {
        m_ProductTypeIndex = value;
        RaisePropertyChangedEvent(nameof(ProductTypeIndex));
        // Every set raises both the property change and SelectionChangedEvent, even when the value
        // is unchanged.
        OnSelectionChanged(new EventArgs());
      }
    }

    public ObservableCollection<NumericOption> ProductTypes
    {
      get { return m_ProductTypes; }
      set
      {
        m_ProductTypes = value;
        RaisePropertyChangedEvent(nameof(ProductTypes));
        // Replacing the whole list also raises SelectionChangedEvent, although the index is left
        // as it was.
        OnSelectionChanged(new EventArgs());
      }
    }

    public DlgNewVIFViewModel(ObservableCollection<NumericOption> types)
    {
      ProductTypes = types;
      ProductTypeIndex = -1;
    }

    private void OnSelectionChanged(EventArgs e)
    {
      SelectionChangedEvent?.Invoke(this, e);
    }
  }
}
