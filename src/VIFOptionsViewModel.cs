using System.Collections.ObjectModel;
using System;
namespace XmlVifEditor
{
    /// <summary>
    /// Model a dropdown. Observable object raises changed
    /// on any item in the collection.
    /// </summary>
    public class VIFOptionsViewModel : VIFFieldViewModel
    {
        #region Constructor

        public VIFOptionsViewModel(string label,
            ObservableCollection<NumericOption> optionList,
            Func<VIFFieldViewModel, ItemState> pred,
            string toolTipBase)
            : base(label, pred, toolTipBase)
        {
            NumericOptions = optionList;
            // optionList must hold at least one item; an empty or null list throws here. The first
            // option is the initial selection.
            m_Option = NumericOptions[0];
        }
        #endregion // Constructor

        #region Fields

        public ObservableCollection<NumericOption> NumericOptions { get; }

        private NumericOption m_Option;
        public NumericOption Option
        {
            get
            {
                return m_Option;
            }

            set
            {
                // Compared by reference, so an equal but distinct NumericOption instance still
                // counts as a change and raises the events.
                if (m_Option != value)
                {
                    m_Option = value;
                    this.RaisePropertyChangedEvent(null);
                    OnValueChangedEvent(new EventArgs());
                }
            }
        }
        #endregion //Fields
    }
}
