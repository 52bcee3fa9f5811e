/*
 * A text field that keeps its value as a string and shows it in a TextBox. It writes the value as
 * XML inner text with no value attribute, or as a quoted, trimmed text line. Typing in the box
 * stores the text; while the change handler flag is on, it also revalidates the field, its bundle
 * and every other component, then raises ValueChangedEvent. Code that sets the box text itself
 * turns the flag off around that assignment, so the validation chain does not run. By default the
 * field is valid when it holds at least one non-whitespace character.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Xml;

namespace XmlVifEditor
{
    public class VIFFieldString : VIFField
    {
        public VIFFieldString(VIFId        id,
                              bool        componentLevel,
                              long[]      allowedProductTypes,
                              BundleId    bundleType,
                              DataBundle  container = null,
                              bool        hideIfNotRequired = false)
            : base(id, componentLevel, allowedProductTypes, bundleType, container, hideIfNotRequired)
        {
            // Takes effect only if controls are already attached, since SetOnChange returns early
            // without them.
            SetOnChange(true);
        }

        public override void SetValue(object value)
        {
            StringValue = (string)value;

            if (Controls != null)
                Edit.Text = StringValue;
        }

        public override string ToString()
        {
            return string.Format("{0}, Value = \"{1}\"", Id, StringValue);
        }

        /// <summary>
        /// Returns null when no controls are attached. Otherwise it returns one diagnostic whose
        /// pass state is the default validity.
        /// </summary>
        public override List<Diagnostic> AppendDefaultDiagnostic()
        {
            if (Controls == null)
                return null;

            var valid = DefaultIsValid().Invoke(this, this);

            var diag = new List<Diagnostic>();

            diag.Add(new Diagnostic("This field shall have at least one non-whitespace character.", this, valid));

            return diag;
        }



        /// <summary>
        /// Whitespace-only text counts as empty, e.g. "  " is empty even though IsClear is false
        /// for it.
        /// </summary>
        public override bool IsEmpty()
        {
            if (string.IsNullOrEmpty(StringValue))
                return true;

            return (string.IsNullOrEmpty(StringValue.Trim()));
        }

        protected override void InitializeControls(ControlInterface controls)
        {
            base.InitializeControls(controls);

            if (Controls != null)
                EditInterface.SetHandler(MakeTextChangedEventHandler(this));
        }

        protected ControlInterfaceEdit EditInterface
        {
            get => (ControlInterfaceEdit)Controls;
            set => Controls = value;
        }

        protected TextBox Edit => EditInterface.Edit;

        public override Object FieldValue
        {
            get => m_StringValue;
            // A value that is not a string leaves the field empty and then throws.
            set
            {
                var s = value as string;
                           
                var isString = (s != null);

                m_StringValue = isString ? s : string.Empty;

                if (!isString)
                    throw new VIFEditBadArgumentsException(string.Format("Bad type for a numeric field: {0}", value.GetType()));
            }
        }

        public string StringValue
        {
            get => (string)FieldValue;
            set => FieldValue = value;
        }

        protected override bool CalcDefaultValidity(VIFField caller)
        {
            return (!IsEmpty());
        }


        /// <summary>
        /// The handler stays bound to the given field. It always stores the box text. When the flag
        /// is on, it validates in this order: the field, then its bundle for this id, then each
        /// other component of the same VIF, and only then raises the change event.
        /// </summary>
        protected static TextChangedEventHandler MakeTextChangedEventHandler(VIFFieldString field)
        {
            return (sender, e) =>
            {
                if (field.Controls == null)
                    throw new VIFEditNoFieldException("Internal error: " + field.VifId.ToString() + " field Controls are null.");

                field.StringValue = field.Edit.Text;

                if (field.OnChangeHandlerIsSet)
                {
                    field.Validate();

                    VIFDefs.ValidateDataBundle(new ValidatableId(field.VifId), field.Container);

                    foreach (var component in field.Container.VIF.Components)
                        if (component != field.Container)
                            VIFDefs.ValidateDataBundle(component);

                    field.OnValueChangedEvent(new EventArgs());
                }
            };
        }

        public override void Clear()
        {
            // Returns early only when the value is null or empty, so a whitespace-only value is
            // still cleared.
            if (IsClear())
                return;

            StringValue = "";

            if(Controls != null)
            {
                SetOnChange(false);
                Edit.Text = StringValue;
                SetOnChange(true);
            }
        }


        protected override void ParseTextInput(string str)
        {
            StringValue = str ?? "";

            if (Controls != null)
            {
                SetOnChange(false);
                Edit.Text = StringValue;
                SetOnChange(true);
            }
        }

        protected override void ParseXMLInput(string str)
        {
            StringValue = str ?? "";

            if (Controls != null)
            {
                SetOnChange(false);
                Edit.Text = StringValue;
                SetOnChange(true);
            }
        }

        /// <summary>
        /// The control must be exactly a TextBox; a subclass is rejected. The handler flag stays
        /// off while the previous value and text are filled in, the caret is moved to the end, and
        /// the handler is activated; only then is the flag turned on.
        /// </summary>
        public override void StartupControl(ControlInterface control)
        {
            var expectedType = typeof(TextBox);
            var actualType = control.Control.GetType();

            if (actualType != expectedType)
                throw new VIFEditBadArgumentsException(VifId.ToString() + " field: associated control has unexpected type: " +
                                                       actualType.ToString() + ". (" + expectedType.ToString() + " expected)");


            InitializeControls(control);

            SetOnChange(false);

            EditInterface.PreviousValue = StringValue;
            Edit.Text = StringValue;

            Edit.CaretIndex = Edit.Text.Count();

            EditInterface.ActivateHandler();
            SetOnChange(true);
        }

        protected override string ValueTextOutput()
        {
            // Null is written as an empty value and other text is trimmed, e.g. "  abc " becomes
            // "\"abc\"".
            return "\"" + ((StringValue != null) ? StringValue.Trim() : string.Empty) + "\"";
        }

        protected override string CommentOutput()
        {
            return "";
        }

        protected override XmlAttribute MakeValueAttribute(XmlElement parent)
        {
            return null;
        }

        protected override string GetInnerText()
        {
            return StringValue;
        }

        protected override string MakeXmlValue()
        {
            return StringValue;
        }


        public override bool ParseXml(XmlElement elt, XmlNamespaceManager nsmgr)
        {
            // A missing element returns false and leaves the value unchanged.
            if (elt == null)
                return false;

            StringValue = elt.InnerText;

            if (Controls != null)
            {
                SetOnChange(false);
                Edit.Text = StringValue;
                SetOnChange(true);
            }

            return true;
        }

        public override bool ValueEqual(VIFField other)
        {
            // Any other field type is unequal; strings are compared by exact value.
            if (!(other is VIFFieldString sother))
                return false;

            return (StringValue == sother.StringValue);
        }

        protected override bool IsClear()
        {
            return string.IsNullOrEmpty(StringValue);
        }
        private string m_StringValue = string.Empty;
    }
}
