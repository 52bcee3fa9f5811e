namespace XmlVifEditor
{
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// A ToolTip composed of one or more TextBlocks
    /// </summary>
    public class FieldToolTip : ToolTip
    {
        private string FieldName { get; }

        protected StackPanel Panel { get; } = new StackPanel
        {
            Orientation = Orientation.Vertical,
        };

        /// <summary>
        /// Shared by every instance and resolved once, by the first constructor that finds them.
        /// </summary>
        private static Style FirstBlockStyle;
        private static Style FollowingBlockStyle;

        public FieldToolTip(string fieldName = null)
        {
            // Null becomes an empty string, so FieldName is never null.
            FieldName = fieldName ?? string.Empty;
            Content = Panel;
            Style = GetStyle("VIFFieldToolTip");

            // A lookup that failed stays null and is retried and logged again by the next
            // instance.
            if (FirstBlockStyle == null)
            {
                FirstBlockStyle = GetStyle("ToolTipFirstTextBlockStyle");
            }

            if (FollowingBlockStyle == null)
            {
                FollowingBlockStyle = GetStyle("ToolTipFollowingTextBlockStyle");
            }
        }

        /// <summary>
        /// Returns null when the key is missing. The miss is logged without a message box.
        /// </summary>
        private static Style GetStyle(string key)
        {
            var style = (Style)Application.Current.TryFindResource(key);
            if (style == null)
            {
                App.Log($"Couldn't find XAML resource '{key}' for TextBlock in ToolTip.", LogLevel.Normal, LogMsgBox.NoShow);
            }
            return style;
        }

        /// <summary>
        /// Throws if i is out of range, or if the child at i is not a TextBlock.
        /// </summary>
        public TextBlock Block(int i)
        {
            return (TextBlock)Panel.Children[i];
        }

        /// <summary>
        /// Append a block to the ToolTip.
        /// If the block doesn't have a Style set, the Style will be set.
        /// If the block has empty text, it's Visibility will be set to Collapsed.
        /// </summary>
        /// <param name="block"></param>
        public void AddToToolTip(TextBlock block)
        {
            // A style the caller already set is kept. Only the first unstyled block added to an
            // empty panel gets the first-block style.
            if (block.Style == null)
            {
                Style style = null;
                if (Panel.Children.Count == 0)
                {
                    style = FirstBlockStyle;
                }
                else
                {
                    style = FollowingBlockStyle;
                }
                block.Style = style;
            }

            // The block is still added, so indexes used by Block(i) count collapsed blocks too.
            if (string.IsNullOrEmpty(block.Text))
            {
                block.Visibility = Visibility.Collapsed;
            }

            Panel.Children.Add(block);
        }

        public void Clear()
        {
            Panel.Children.Clear();
        }
    }
}
