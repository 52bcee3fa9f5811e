/*
 * Adapts a WPF ComboBox and its Label to the ControlInterface contract, holding one
 * SelectionChangedEventHandler that is subscribed to and unsubscribed from the combo's
 * SelectionChanged event.
 */
using System.Windows.Controls;

namespace XmlVifEditor
{
    #region ControlInterfaceCombo

    public class ControlInterfaceCombo : ControlInterface
    {
        public ComboBox Combo { get { return (ComboBox)Control; } }
        private SelectionChangedEventHandler ComboHandler { get { return (SelectionChangedEventHandler)Handler; } }

        public ControlInterfaceCombo(ComboBox combo, Label label)
            : base(combo, label)
        { }

        /// <summary>
        /// Rejects any delegate that is not a SelectionChangedEventHandler. It unhooks a stored
        /// handler first so that handler does not stay subscribed, then stores the new one without
        /// subscribing it; ActivateHandler does that.
        /// </summary>
        public override void SetHandler(System.Delegate handler, params System.Delegate[] additonalHandlers)
        {
            if (!(handler is SelectionChangedEventHandler))
            {
                throw new VIFEditBadArgumentsException("Event handler for combo field is not type SelectionChangedEventHandler");
            }
            else if (Handler != null)
            {
                DeactivateHandler();
            }
            Handler = handler;
        }

        public override void ActivateHandler()
        {
            if (CanActivate())
            {
                Combo.SelectionChanged += ComboHandler;
            }
            IsActivated = true;
        }

        public override void DeactivateHandler()
        {
            if (CanDeactivate())
            {
                Combo.SelectionChanged -= ComboHandler;
            }
            IsActivated = false;
        }
    }

    #endregion ControlInterfaceCombo

}
