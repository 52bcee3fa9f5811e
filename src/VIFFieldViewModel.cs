/*
 * Base view model for one VIF field. It derives a display label and an underscore-joined field
 * name from the raw label, works out its state on each read through the supplied predicate, and
 * builds a three-line tooltip whose warning line is shown or hidden from that state. Subclasses
 * call OnValueChangedEvent after changing their value, so ValueChangedEvent listeners learn of
 * edits.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;

namespace XmlVifEditor
{
    /// <summary>
    /// Base class for view models of the various field types in a VIF.
    /// </summary>
    public class VIFFieldViewModel : ObservableObject
    {
        #region Constructor
        public VIFFieldViewModel(string label,
            Func<VIFFieldViewModel, ItemState> pred,
            string toolTipBase)
        {
            // FieldName joins the label's space-separated words with underscores, so "Max Power"
            // becomes "Max_Power". Label doubles each underscore, so "Max_Power" becomes
            // "Max__Power".
            FieldName = AdjustLabelNameForDisplay(label, ' ', "_");
            Label = AdjustLabelNameForDisplay(label, '_', "__");
            m_GetItemState = pred;
            m_ToolTipBase = toolTipBase != null ? string.Format("{0} ({1})", toolTipBase, FieldName) : string.Empty;

            InitializeToolTip();
        }

        private void InitializeToolTip()
        {
            m_ToolTip = new FieldToolTip(FieldName)
            {
                Visibility = m_ToolTipBase != null ? Visibility.Visible : Visibility.Hidden
            };
            m_ToolTip.AddToToolTip(new TextBlock()
            {
                Text = m_ToolTipBase,
                Foreground = AppColors.TextDefault
            });
            // Block order matters: UpdateToolTip addresses this warning as block 1, so adding or
            // moving a block ahead of it would toggle the wrong line.
            m_ToolTip.AddToToolTip(new TextBlock()
            {
                Text = "This field shall have at least one non-whitespace character.",
                Foreground = AppColors.Bad,
                FontWeight = FontWeights.Bold
            });
            m_ToolTip.AddToToolTip(new TextBlock()
            {
                Text = VIFDefs.ToolTipAddendum,
                Foreground = AppColors.TextDefault
            });
        }
        #endregion //Constructor

        #region Fields
        public string Label { get; }

        protected void OnValueChangedEvent(EventArgs e)
        {
            ValueChangedEvent?.Invoke(this, e);
        }

        private string FieldName { get; set; }

        private FieldToolTip m_ToolTip;
        public FieldToolTip ToolTip
        {
            get
            {
                // Each read refreshes the warning line from the current State, so the tooltip
                // matches the value at the moment it is shown.
                UpdateToolTip();
                return m_ToolTip;
            }
            set
            {
                m_ToolTip = value;
                // A null property name marks every property as changed.
                this.RaisePropertyChangedEvent(null);
                OnValueChangedEvent(new EventArgs());
            }
        }

        /// <summary>
        /// The result is not cached. The predicate runs on every read, so the result follows later
        /// edits without separate notification.
        /// </summary>
        public ItemState State { get { return m_GetItemState(this); } }

        private readonly Func<VIFFieldViewModel, ItemState> m_GetItemState;
        private readonly string m_ToolTipBase;

        public event EventHandler ValueChangedEvent;
        #endregion // Fields

        #region Methods
        private void UpdateToolTip()
        {
            m_ToolTip.Block(1).Visibility = State == ItemState.Invalid ? Visibility.Visible : Visibility.Collapsed;
        }

        private static string AdjustLabelNameForDisplay(string label, char currentSeparator, string newSeparator)
        {
            // Replace each separator between the parts of the label with the new separator.
            // First, number of parts in the label.
            var partCount = label.Split(currentSeparator).Length;
            // When a one-character separator becomes two characters, the result is the label
            // length plus parts minus one. For example, "a_b" becomes "a__b", 4 characters, within
            // a capacity of 5.
            var buffer = new StringBuilder(label.Count() + partCount);
            var first = true;
            foreach (var labelPart in label.Split(currentSeparator))
            {
                if (!first)
                {
                    buffer.Append(newSeparator);
                }
                first = false;
                buffer.Append(labelPart);
            }
            return buffer.ToString();
        }
        #endregion // Methods
    }
}
