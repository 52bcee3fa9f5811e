/*
 * Classifies an item as not required, fixed, invalid or valid.
 */
namespace XmlVifEditor
{
    public enum ItemState
    {
        NotRequired,

        Fixed,

        Invalid,

        Valid
    }
}
