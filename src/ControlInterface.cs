/*
 * Wraps a WPF control and its label so callers can attach, detach and re-attach event handlers and
 * show a tooltip built for a validatable item. The abstract base holds the control, label, stored
 * delegate and activation flag, while subclasses decide what activation subscribes. For the
 * TextBox wrapper, SetHandler must run before ActivateHandler, because CanActivate throws when no
 * handler is stored. The ListBox wrapper only toggles the flag.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace XmlVifEditor
{
	public abstract class ControlInterface
	{
		public Control Control { get; private set; }
		public Label Label { get; private set; }
		protected System.Delegate Handler;
		protected bool IsActivated { get; set; }

		/// <summary>
		/// The blank-line separator appears only when base text exists: base "Voltage" gives
		/// "Voltage", two newlines, then the addendum; empty base text gives the addendum alone.
		/// </summary>
		protected virtual string MakeDefaultToolTip() { return $"{m_TooltipBaseText}{(string.IsNullOrEmpty(m_TooltipBaseText) ? "" : "\n\n")}{VIFDefs.ToolTipAddendum}"; }
		protected ControlInterface(Control control, Label label)
		{
			Control = control ?? throw new VIFEditBadArgumentsException(
																		"ControlInterface: null control.");
			Label = label ?? throw new VIFEditBadArgumentsException(
																	"ControlInterface: null label.");
			// Captured once, before UpdateToolTip replaces Control.ToolTip with a
			// ValidatableItemToolTip; a tooltip that is not a string yields an empty base text.
			m_TooltipBaseText = Control.ToolTip as string ?? string.Empty;
		}

		public void ClearToolTip()
		{
			if (Control == null)
				return;
				
			// The as cast makes this a no-op while the tooltip is still the original string or
			// null.
			var toolTip = Control.ToolTip as ValidatableItemToolTip;
			toolTip?.Clear();
		}

		public void UpdateToolTip(ValidatableItem validatable)
		{
			if (Control == null)
				return;

		var toolTip = new ValidatableItemToolTip( validatable, m_TooltipBaseText );
		if (toolTip.Content==null)
			toolTip.Content = MakeDefaultToolTip();
		// If resource not defined, system style will be used
		const string VIF_FIELD_RESOURCE = "VIFFieldToolTip";
		// TryFindResource returns null for a missing key instead of throwing, so a missing style
		// is only logged.
		var style = (Style) Application.Current.MainWindow.TryFindResource(VIF_FIELD_RESOURCE);
		if (style == null)
			App.Log($"Couldn't find XAML resource '{VIF_FIELD_RESOURCE}' for ToolTip (item {validatable.Id}).", LogLevel.Normal, LogMsgBox.NoShow);
		else
			toolTip.Style = style;
		// One tooltip object serves both label and control, so hovering either shows the same
		// text.
		Label.ToolTip = Control.ToolTip = toolTip;
		}

		public abstract void SetHandler( System.Delegate handler, params System.Delegate[] additonalHandlers);
		public abstract void ActivateHandler();		
		public abstract void DeactivateHandler();

		protected bool CanActivate()
		{
			if ( Handler == null )
				throw new VIFEditorException(
												$"{GetType()} class: handler is not set: cannot activate." );

			// False when already active, which keeps ActivateHandler from subscribing the same
			// delegate twice.
			return !IsActivated;
		}

		protected bool CanDeactivate()
		{
			if ( Handler == null )
				throw new VIFEditorException(
												$"{GetType()} class: handler is not set: cannot deactivate." );

			return IsActivated;
		}
		private readonly string m_TooltipBaseText = "";
	}

	public class ControlInterfaceEdit : ControlInterface
	{
		public TextBox Edit => (TextBox) Control;

		public string PreviousValue { get; set; }

		/// <summary>
		/// Casts the base-class delegate back; SetHandler has already checked that it is a
		/// TextChangedEventHandler.
		/// </summary>
		private System.Windows.Controls.TextChangedEventHandler EditHandler => (TextChangedEventHandler)Handler;
		private System.Windows.RoutedEventHandler SelectionChangedHandler { get; set; }

		public ControlInterfaceEdit(TextBox edit, Label label) : base(edit, label)
		{
			Handler = null;
		}

		public override void SetHandler( System.Delegate handler, params System.Delegate[] additionalHandlers)
		{
			if (!(handler is TextChangedEventHandler))
				throw new VIFEditBadArgumentsException(
														"Event handler for edit field is not type TextChangedEventHandler");
			
			var hasAdditionalHandler = additionalHandlers != null &&
										additionalHandlers.Length > 0;

			if ( hasAdditionalHandler  &&
				 !(additionalHandlers[0] is RoutedEventHandler) )
				throw new VIFEditBadArgumentsException(
														"Selection Changed Event handler for edit field is not type RoutedEventHandler");

			// Unsubscribes the old delegate before it is overwritten, since afterwards it could no
			// longer be removed.
			if ( Handler != null)
				DeactivateHandler();
			Handler = handler;
			if (hasAdditionalHandler)
				SelectionChangedHandler = (RoutedEventHandler) additionalHandlers[0];
		}

		public override void ActivateHandler()
		{
			if ( CanActivate() )
			{
				Edit.TextChanged += EditHandler;
				if ( SelectionChangedHandler != null )
					Edit.SelectionChanged += SelectionChangedHandler;
			}
			// Set outside the check, so a repeated call leaves the flag true without new
			// subscriptions.
			IsActivated = true;
		}

		public override void DeactivateHandler()
		{
			if ( CanDeactivate() )
			{
				Edit.TextChanged -= EditHandler;
				if ( SelectionChangedHandler != null )
					Edit.SelectionChanged -= SelectionChangedHandler;
			}
			IsActivated = false;
		}
	}
	public class ControlInterfaceControlSet : ControlInterface
	{
		public ListBox ListBox => (ListBox)Control;
		public ControlInterfaceControlSet(ListBox listBox, Label label) : base(listBox, label)
		{ }

		/// <summary>
		/// No delegates are stored here; SetHandler ignores its arguments and activation only
		/// records state.
		/// </summary>
		public override void ActivateHandler()
		{
			IsActivated = true;
		}

		public override void DeactivateHandler()
		{
			IsActivated = false;
		}

		public override void SetHandler( System.Delegate handler, params System.Delegate[] additonalHandlers) {}

	}

}
