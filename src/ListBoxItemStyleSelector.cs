/*
 * Gives list box items a style whose resources replace the system highlight brush with the
 * application's selected-background colour.
 */
using System.Windows;
using System.Windows.Controls;

namespace XmlVifEditor
{
    public class ListBoxItemStyleSelector : StyleSelector
    {
        public override Style SelectStyle(object item, DependencyObject container)
        {
            // Builds a fresh style on every call, whatever the item.
            return new Style
            {
                TargetType = typeof(ListBoxItem),
                Resources = { { SystemColors.HighlightBrushKey, AppColors.ListBoxSelectedBackground } }
            };
        }
    }
}
