/*
 * Shows the release notes by loading the RTF bytes of an embedded resource into the window's rich
 * text box. The window closes when its button is clicked.
 */
using System.IO;
using System.Windows;
using System.Windows.Controls;

namespace XmlVifEditor
{
    /// <summary>
    /// Interaction logic for ReleaseNotes.xaml
    /// </summary>
    /// 
    public partial class ReleaseNotes
    {
        public ReleaseNotes()
        {
            InitializeComponent();

            var ms = new MemoryStream(XmlVifEditorResource.ReleaseNotes);
            EditReleaseNotes.Selection.Load(ms, DataFormats.Rtf);
        }


        private void Button_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }


    }
}
