/*
 * A user control exposing three bindable dependency properties: a port manager view model, a
 * product type and an integer item-change value; the constructor only loads the XAML markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace XmlVifEditor
{
    /// <summary>
    /// Interaction logic for PortManager.xaml
    /// </summary>
    public partial class PortManager : UserControl
    {
        public static readonly DependencyProperty PortsProperty =
            DependencyProperty.Register("Ports", typeof(PortManagerViewModel), typeof(PortManager));

        public PortManagerViewModel Ports
        {
            get { return (PortManagerViewModel)GetValue(PortsProperty); }
            set { SetValue(PortsProperty, value); }
        }

        /// <summary>
        /// Registered without metadata, so ProductType reads 0 until something sets or binds it.
        /// </summary>
        public static readonly DependencyProperty ProductTypeProperty =
            DependencyProperty.Register("ProductType", typeof(long), typeof(PortManager));

        public long ProductType
        {
            get { return (long)GetValue(ProductTypeProperty); }
            set { SetValue(ProductTypeProperty, value); }
        }

        /// <summary>
        /// Also registered without metadata, so ItemChanged reads 0 until set or bound.
        /// </summary>
        public static readonly DependencyProperty ItemChangedProperty =
            DependencyProperty.Register("ItemChanged", typeof(int), typeof(PortManager));

        public int ItemChanged
        {
            get { return (int)GetValue(ItemChangedProperty); }
            set { SetValue(ItemChangedProperty, value); }
        }

        public PortManager()
        {
            InitializeComponent();
        }
    }
}
