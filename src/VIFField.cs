/*
 * Base class for one editable VIF value. A field is created with its allowed product types and its
 * container, then set up from a VIFFieldBuilder whose callbacks decide whether it is required and
 * valid. Subclasses supply value storage, parsing and output. UpdateDisplay turns required and
 * valid flags into the enabled state, visibility and colours of the attached label and control.
 * The same field writes itself either as a text line, named from its id and the chain of
 * containers, or as an XML element.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Linq;
using System.Windows;



namespace XmlVifEditor
{
    public abstract class VIFField : ValidatableItem
    {
        protected sealed class Constants
        {
            public const int ToolTipBlockTopMarginOffset = 8;
        }

        //--------------------------

        public VIFField(VIFId             id,
            bool              componentLevel,
            long[]            allowedProductTypes,
            BundleId          bundleType,
            DataBundle        container,
            bool              hideIfNotRequired)
            : base(id, componentLevel, allowedProductTypes, bundleType, container ?? VIFDefs.GetCurrentComponent())
        {
            HideIfNotRequired = hideIfNotRequired;

            // FieldInitialized stays false until Initialize has run with a builder.
            FieldInitialized        = false;
            // Container is read here, which is why the base call replaces a null container with
            // VIFDefs.GetCurrentComponent(). After this line, every value change also reaches the
            // container's handler.
            ValueChangedEvent       += Container.OnValueChangedEvent;
            IsFullyConstrained      = false;

            ValidateAllowedProductTypes(allowedProductTypes);
        }

        public override void Initialize(IDescendentBuilder builder)
        {
            // The builder must be a VIFFieldBuilder; any other IDescendentBuilder throws an
            // InvalidCastException here.
            var fieldBuilder = (VIFFieldBuilder)builder;

            VifInitialize(fieldBuilder.Ancestors, fieldBuilder.IsRequired, fieldBuilder.Update, fieldBuilder.IsValid, fieldBuilder.OnLoad);
        }

        private void VifInitialize(List<ValidatableId>  ancestors,
                                   Func<ValidatableItem, ValidatableItem, DataBundle, bool> isreq,
                                   Action<ValidatableItem> update,
                                   Func<ValidatableItem, ValidatableItem, DataBundle, bool> isvalid,
                                   Action<ValidatableItem> onLoad = null)
        {
            Ancestors = ancestors;

            IsRequiredFunc  = isreq;
            IsValidFunc     = isvalid;
            UpdateFunc      = update;

            // A null onLoad keeps any load callback that is already set. The required, valid and
            // update callbacks are always replaced, even with null.
            if (onLoad != null)
                OnLoadFunc = onLoad;

            FieldInitialized = true;
        }

        /// <summary>
        /// The shallow copy shares its delegates with the original but gets its own ancestor list,
        /// no controls, value changes passed on to its new container only, and cleared update and
        /// validation flags, so the copy is checked again in its new container.
        /// </summary>
        public override ValidatableItem MakeCopy(DataBundle container)
        {
            var newField = (VIFField)MemberwiseClone();

            newField.Controls          = null;
            newField.Container         = container;
            // Assigning the event instead of adding to it drops the handlers copied from the
            // original, so only the new container hears the copy's changes.
            newField.ValueChangedEvent = container.OnValueChangedEvent;
            newField.Ancestors         = new List<ValidatableId>(Ancestors);
            newField.HasBeenUpdated    = false;
            newField.HasBeenValidated  = false;

            return newField;
        }

        /// <summary>
        /// Splits the name mapped to the field id at '@'. A name without '@' is returned whole.
        /// Otherwise the parts are joined with container bundle numbers, outermost first, with one
        /// number placed after each part while numbers remain. Example: for "A@B@", a container
        /// numbered 5 whose parent is numbered 2 (and that parent's parent is the root), the result
        /// is "A2B5".
        /// </summary>
        private string MakeFieldName()
        {
            var textName = VIFTextIo.TextFieldIdsToNames[Id.FieldId];

            var list = textName.Split('@');

            // String fields get a "$" prefix, except hex-digit strings, which are also
            // VIFFieldString.
            var stringPrefix = (this is VIFFieldString && !(this is VIFFieldHexDigits)) ? "$" : "";

            if (list.Count() == 1)
                return stringPrefix + VIFTextIo.TextFieldIdsToNames[Id.FieldId];

            var name = "";

            var indexList = new List<string>();

            // The outermost container, the one without a parent, adds no number.
            for (var cont = Container; cont!= null && cont.Parent != null; cont = cont.Parent)
                indexList.Insert(0, cont.BundleNumber.ToString());

            for (var i = 0; i < list.Count(); ++i)
            {
                name += list[i];

                if (i < indexList.Count())
                    name += indexList[i];
            }

            return stringPrefix+name;
        }

        public override string TextOutput(int indentCount)
        {
            // A field that is not required writes nothing at all, not even an empty line.
            if (!IsRequired(false))
                return "";

            var name    = MakeFieldName();
            var value   = ValueTextOutput();
            var comment = CommentOutput();

            return VIFDefs.TextOutput(indentCount, name, value, comment);
        }

        /// <summary>
        /// Fields outside the allowed product types are never required. With no callback, a field
        /// is always required. The callback receives this field as its second argument only when a
        /// diagnostic is wanted.
        /// </summary>
        public override bool IsRequired(bool makeDiagnostic = false)
        {
            var saved = CheckingRequiredStatus;

            try
            {
                CheckingRequiredStatus = makeDiagnostic;

                if (!IsAllowedProductType())
                    return false;

                if (IsRequiredFunc == null)
                    return true;

                return IsRequiredFunc(this, (makeDiagnostic ? this : null), Container);
            }
            finally
            {
                // Restoring the saved flag in finally keeps an enclosing check's state correct
                // even if the callback throws.
                CheckingRequiredStatus = saved;
            }
        }


        public void OnLoad()
        {
            OnLoadFunc?.Invoke(this);
        }

        public bool IsFullyConstrained { get; set; }

        /// <summary>
        /// Reads the attached control, so controls must be set before this is used.
        /// </summary>
        public bool IsEnabled => Controls.Control.IsEnabled;


        /// <summary>
        /// Once HasBeenValidated is set, the stored result is returned without calling anything.
        /// MakeCopy clears that flag, so a copy is checked again.
        /// </summary>
        public override bool IsValid(bool makeDiagnostic = true)
        {
            var saved = CheckingValidationStatus;

            try
            {
                CheckingValidationStatus = makeDiagnostic;

                if (HasBeenValidated)
                    return FieldIsValid;

                var valid = false;

                // Messages are cleared only when no enclosing call asked for diagnostics, so
                // nested checks add to the outer call's list.
                if (!saved)
                    IsValidDiagnosticMessages.Clear();

                // The default check always passes this field as the caller, whatever
                // makeDiagnostic is.
                if (IsValidFunc == null)
                    valid = DefaultIsValid().Invoke(this, this);
                else
                    valid = IsValidFunc(this, (makeDiagnostic ? this : null), Container);

                FieldIsValid = valid;
                return valid;
            }
            finally
            {
                CheckingValidationStatus = saved;
            }
        }

        public Func<VIFField, VIFField, bool> DefaultIsValid()
        {
            return (field, caller) => CalcDefaultValidity(caller);
        }


        /// <summary>
        /// Returns true only when the requested handler state differs from the current one, e.g.
        /// adding while already set gives false.
        /// </summary>
        private bool DoChangeHandler(bool wantToAdd)
        {
            var changeIt = false;

            if (wantToAdd && !OnChangeHandlerIsSet)
                changeIt = true;

            else if (!wantToAdd && OnChangeHandlerIsSet)
                changeIt = true;

            return changeIt;
        }

        public abstract object FieldValue { get; set; }

        public event EventHandler ValueChangedEvent;

        protected void OnValueChangedEvent(EventArgs e)
        {
            ValueChangedEvent?.Invoke(this, e);
        }

        protected abstract string ValueTextOutput();
        protected abstract string CommentOutput();

        public abstract void SetValue(object value);

        public bool OnChangeHandlerIsSet { get; protected set; }

        public override void SetOnChange(bool add = true)
        {
            // Without controls, the handler flag is left as it is.
            if (Controls == null)
                return;

            if (DoChangeHandler(add))
            {
                if (add)
                    OnChangeHandlerIsSet = true;
                else
                    OnChangeHandlerIsSet = false;
            }
        }

        public VIFId VifId => Id.FieldId;

        protected abstract bool IsClear();

        public bool FieldInitialized { get; private set; }
        private bool FieldIsValid { get; set; }

        private Func<ValidatableItem, ValidatableItem, DataBundle, bool> IsRequiredFunc { get; set; }

        private Func<ValidatableItem, ValidatableItem, DataBundle, bool> IsValidFunc { get; set; }

        protected Action<ValidatableItem> OnLoadFunc { get; set; }

        public bool HideIfNotRequired { get; }

        protected abstract bool CalcDefaultValidity(VIFField caller);

        /// <summary>
        /// Needs Controls to be set. The label and the control are always switched together.
        /// </summary>
        public void Enable(bool enable)
        {
            Controls.Control.IsEnabled = enable;
            Controls.Label.IsEnabled   = enable;
        }



        /// <summary>
        /// Example: a field that is required, not constrained and invalid is enabled, with a Bad
        /// label and default control text. A field that is required and constrained is disabled,
        /// with both parts in the Constrained colour. A field that is not required is disabled and
        /// shown in NotRequired, or collapsed if HideIfNotRequired is set.
        /// </summary>
        public override void UpdateDisplay(bool isRequired, bool isValid)
        {
            if (Controls == null)
                return;

            // The control is enabled when the field is required and not fully fixed.
            var enableControl = (!IsFullyConstrained) & isRequired;

            Enable(enableControl);

            var color = AppColors.NotRequired;

            if (isRequired)
            {
                if (IsFullyConstrained)
                    color = AppColors.Constrained;
                else
                    color = isValid ? AppColors.Good : AppColors.Bad;
                Controls.Label.Visibility   = Visibility.Visible;
                Controls.Control.Visibility = Visibility.Visible;
            }
            else if (HideIfNotRequired)
            {
                Controls.Label.Visibility   = Visibility.Collapsed;
                Controls.Control.Visibility = Visibility.Collapsed;
            }
            else
            {
                Controls.Label.Visibility   = Visibility.Visible;
                Controls.Control.Visibility = Visibility.Visible;
            }

            // While enabled, only the label carries the state colour; a disabled control takes the
            // same colour as its label.
            if (enableControl)
                Controls.Control.Foreground = AppColors.TextDefault;
            else
                Controls.Control.Foreground = color;

            Controls.Label.Foreground = color;
        }


        /// <summary>
        /// Only the Text and XML formats are handled; any other FileType throws.
        /// </summary>
        public void ParseInput(FileType fileType, string str)
        {
            switch (fileType)
            {
                case FileType.Text:
                    ParseTextInput(str);
                    break;

                case FileType.XML:
                    ParseXMLInput(str);
                    break;

                default:
                    throw new VIFEditBadArgumentsException("Unexpected FileType: " + fileType.ToString() + ".");
            }
        }

        protected abstract void ParseTextInput(string str);
        protected abstract void ParseXMLInput(string str);

        private string MakeXmlTag()
        {
            return Id.ToString();
        }

        private XmlElement MakeXmlElement(XmlElement parent)
        {
            return parent.OwnerDocument.CreateElement(MakeXmlTag(), VIFXmlIo.VifUri);
        }

        protected virtual XmlAttribute MakeValueAttribute(XmlElement parent)
        {
            return parent.OwnerDocument.CreateAttribute("value");
        }

        protected virtual string GetInnerText()
        {
            return CommentOutput();
        }
        protected abstract string MakeXmlValue();

        /// <summary>
        /// Empty fields write no element. The element is named by the id in the VIF namespace. A
        /// value attribute is added only when the subclass returns one, and the inner text defaults
        /// to the comment output.
        /// </summary>
        public override void AppendToXml(XmlElement parent)
        {
            if (IsEmpty())
                return;

            var elt = MakeXmlElement(parent);

            var attr = MakeValueAttribute(parent);

            if (attr != null)
            {
                attr.InnerText = MakeXmlValue();
                elt.Attributes.Append(attr);
            }

            var innerText = GetInnerText();

            if (!string.IsNullOrEmpty(innerText))
                elt.InnerText = innerText;

            parent.AppendChild(elt);

            App.Log($"Added field {Id}, value attribute='{(attr != null ? attr.InnerText : "")}', inner text='{elt.InnerText}'.", LogLevel.DebugHigh, LogMsgBox.NoShow);
        }

        /// <summary>
        /// Returns null when the element has no "value" attribute.
        /// </summary>
        protected string GetValueAttribute(XmlElement elt)
        {
            var xmlAttr = (XmlAttribute)elt.Attributes.GetNamedItem("value");

            string valueString = null;

            if (xmlAttr != null)
                valueString = xmlAttr.InnerText;

            return valueString;
        }

        public abstract bool ValueEqual(VIFField other);
    }
}
