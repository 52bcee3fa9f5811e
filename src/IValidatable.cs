/*
 * Declares the kinds of object a data object collection can hold, and the contract each
 * validatable item meets. An item reports whether it is required and valid, refreshes its attached
 * control and tooltip, and collects diagnostics. It also copies itself into another container and
 * writes itself to or reads itself from XML.
 */
using System.Collections.Generic;
using System.Windows.Controls;
using System.Xml;

namespace XmlVifEditor
{
	/// <summary>
	/// Used as the key of a parent object's collections and of VIFDefs.CollectionAllowedTypes;
	/// Unassigned is the enum's default value.
	/// </summary>
	public enum DataObjectType
	{
		Unassigned,
		Default,
		SrcPdoList,
		SnkPdoList,
		SOPSVIDList,
		CableSVIDList,
		SOPSVIDModeList,
		CableSVIDModeList
	}

	public interface IValidatable
	{
		ValidatableId Id { get; }
		List<ValidatableId> Ancestors { get; set; }
		DependencyGroup DependencyGroup { get; set; }
		bool IsDescendantOf(ValidatableId id);
		bool HasBeenUpdated { get; set; }
		bool HasBeenValidated { get; set; }
		void Update(bool isRequired);
		void Validate();
		bool IsRequired(bool makeDiagnostic = false);
		bool IsValid(bool makeDiagnostic = true);
		void UpdateDisplay(bool isreq, bool isvalid);
		void UpdateDisplay();
		void SetOnChange(bool yes = true);
		void Initialize(IDescendentBuilder builder);
		/// <summary>
		/// Returns a copy whose container is the given data object.
		/// </summary>
		IValidatable MakeCopy(DataObject container);
		DataObject Container { get; set; }
		string TextOutput(int indentCount);
		void AppendToXml(XmlElement elt);
		bool ParseXml(XmlElement elt, XmlNamespaceManager nsmgr);
		bool IsEmpty();
		bool CheckingRequiredStatus { get; set; }
		bool CheckingValidationStatus { get; set; }
		void AddDiagnosticMessage(Diagnostic diagnostic);
		void AddDiagnosticMessage(string formatStr, bool succeeded, bool outputOnSuccess, bool outputOnNotRequired, params object[] arguments);
		void UpdateToolTip();
		List<Diagnostic> IsValidDiagnosticMessages { get; }
		void StartupControl(ControlInterface control);
		void AttachControl(ControlInterface controls);
		string IdString();
		string FullIdString();
	}
}
