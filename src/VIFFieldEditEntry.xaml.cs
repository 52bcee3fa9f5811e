/*
 * Code-behind for an editing control that exposes two dependency properties, the text field it
 * shows and its layout orientation, plus a typed view of its DataContext.
 */
using System.Windows;
using System.Windows.Controls;

namespace XmlVifEditor
{
    /// <summary>
    /// Interaction logic for VIFFieldEditEntry.xaml
    /// </summary>
    public partial class VIFFieldEditEntry : UserControl
    {
        VIFFieldViewModel ViewModel
        {
            // DataContext is cast directly, so a DataContext of any other type throws
            // InvalidCastException when this property is read.
            get { return (VIFFieldViewModel)this.DataContext; }
        }

        public VIFFieldEditEntry()
        {
            InitializeComponent();
        }

        public static readonly DependencyProperty FieldProperty = 
            DependencyProperty.Register("Field", typeof(VIFTextViewModel), typeof(VIFFieldEditEntry));
   

        public VIFTextViewModel Field
        {
            get { return (VIFTextViewModel)GetValue(FieldProperty); }
            set { SetValue(FieldProperty, value); }
        }

        /// <summary>
        /// Orientation is Vertical unless XAML or a binding sets it.
        /// </summary>
        public static readonly DependencyProperty OrientationProperty =
            DependencyProperty.Register("Orientation", typeof(System.Windows.Controls.Orientation),
                typeof(VIFFieldEditEntry), new UIPropertyMetadata(Orientation.Vertical));

        public Orientation Orientation
        {
            get { return (Orientation)GetValue(OrientationProperty); }
            set { SetValue(OrientationProperty, value); }
        }

    }
}
