namespace XmlVifEditor
{
    /// <summary>
    /// Various debugging options that can be turned on and off as needed.
    /// </summary>
    public class DebugOptions
    {
        /// <summary>
        /// Force all definition control tab items to be visible if true, false otherwise and if appropriate for VIF level.
        /// </summary>
        public bool ShowAllTabs { get; set; } = false;

        /// <summary>
        /// True to suppress all modal prompts if the suppression is not likely to cause a crash,
        /// false to allow all prompts.
        /// </summary>
        public bool SuppressPrompts { get; set; } = false;
    }
}
