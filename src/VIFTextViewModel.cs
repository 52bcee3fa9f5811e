/*
 * Text field view model that holds a string value and reports edits through both property-changed
 * and ValueChangedEvent notifications.
 */
using System;
namespace XmlVifEditor
{
    /// <summary>
    /// View model for a text field for the view. Each field can notify when changed.
    /// </summary>
    public class VIFTextViewModel : VIFFieldViewModel
    {
        #region Constructor
        public VIFTextViewModel(string label,
            string value,
            Func<VIFFieldViewModel, ItemState> pred,
            string toolTipBase)
            : base(label, pred, toolTipBase)
        {
            // The field is set directly, so the initial value raises no change events.
            m_Value = value;
        }
        #endregion // Constructor

        #region Fields

        private string m_Value;
        public string Value
        {
            get
            {
                return m_Value;
            }
            set
            {
                // This is an ordinal string comparison, so assigning an equal string raises
                // neither event.
                if (m_Value != value)
                {
                    m_Value = value;
                    this.RaisePropertyChangedEvent(null);
                    OnValueChangedEvent(new EventArgs());
                }
            }
        }
        #endregion //Fields
    }
}
