namespace XmlVifEditor
{
    /// <summary>
    /// Class to encapsulate an imported long and its corresponding string label.  Class
    /// maintains a long value and a string label.  When used for a combobox, the string label is rendered in the combobox.
    /// This class doesn't render it, but just holds the two field so that it can be re-used
    /// in multiple combobox scenarios
    /// </summary>
    public class NumericOption
    {
        // Value in VIF and its associated label
        public long Value { get; }
        public string LabelText { get; }

        // Can this value be selected by the user?
        public bool Selectable { get { return (Value == -1 ? false : true); } }

        /// <summary>
        /// Value -1 marks no selection; Selectable is false for it.
        /// </summary>
        public static readonly NumericOption Unselected = new NumericOption(-1, string.Empty);

        public NumericOption(long value, string labelText)
        {
            this.Value = value;
            this.LabelText = labelText;
        }
    }
}
