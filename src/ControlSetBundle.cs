/*
 * Defines copy levels and an interface that builds a control set for a data bundle.
 */
using System.Windows.Controls;
using System.Xml.Serialization;

namespace XmlVifEditor
{
    public enum CopyLevel
    {
        NoCopy,
        ComponentCopy,
        AllCopy
    }
    public interface IControlSetOwner
    {
        DataBundleControlSet InitControlSet(DataBundle data);
    }
}
