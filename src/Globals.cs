/*
 * Gathers small enums for default naming, file type, field level, exception handling and save
 * mode, plus IAttachable, which dialogs implement to attach their controls and expose OK and
 * Cancel buttons.
 */
using System.Windows;
using System.Windows.Controls;
using System.Xml.Schema;

namespace XmlVifEditor
{
    public enum DefaultNameOnEmpty
    {
        Empty,
        Display,
        FileName
    }

    public enum FileType
    {
        Text,
        XML
    }

    /// <summary>
    /// This is the element level of VIF Elements.  Product and Component
    /// </summary>
    public enum VIFFieldLevel
    {
        Product,
        Component
    }

    public enum HandleException
    {
        Throw,

        NoThrow
    }

    public enum SaveType
    {
        Save,
        Export
    }
    internal interface IAttachable
    {
        void AttachControls();
        Button OkButton { get; }
        Button CancelButton { get; }
    }
}
