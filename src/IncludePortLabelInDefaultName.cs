/*
 * A yes-or-no choice about putting the port label in default names.
 */
using System.Windows.Media.Animation;
using System.Xml.Serialization;

namespace XmlVifEditor
{
    #region Enums
    public enum IncludePortLabelInDefaultName
    {
        Yes,
        No
    }
    #endregion
}
