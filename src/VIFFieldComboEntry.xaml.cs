/*
 * A user control exposing two dependency properties for XAML binding: Field, an options view
 * model, and Orientation, which defaults to Vertical when it is not set. Each CLR property only
 * wraps GetValue and SetValue on its registered dependency property.
 */
using System.Windows;
using System.Windows.Controls;


namespace XmlVifEditor
{
    /// <summary>
    /// Interaction logic for VIFFieldComboEntry.xaml
    /// </summary>
    public partial class VIFFieldComboEntry : UserControl
    {
        public VIFFieldComboEntry()
        {
            InitializeComponent();
        }

        public VIFOptionsViewModel Field
        {
            get { return (VIFOptionsViewModel)GetValue(FieldProperty); }
            set { SetValue(FieldProperty, value); }
        }

        public static readonly DependencyProperty FieldProperty =
            DependencyProperty.Register("Field", typeof(VIFOptionsViewModel), typeof(VIFFieldComboEntry));

        public Orientation Orientation
        {
            get { return (Orientation)GetValue(OrientationProperty); }
            set { SetValue(OrientationProperty, value); }
        }

        public static readonly DependencyProperty OrientationProperty =
            DependencyProperty.Register("Orientation", typeof(Orientation), typeof(VIFFieldComboEntry), new UIPropertyMetadata(Orientation.Vertical));
    }
}
