/*
 * Wraps component-level data as a DataObject bound to a VIF and exposes its port label. The label
 * is read from the Validatables map through a typed lookup that throws VIFEditNoFieldException
 * when the field is missing or is not a string field.
 */
namespace XmlVifEditor
{
    using System;
    using System.ComponentModel;
    using System.Windows;

    public class ComponentDataObject : DataObject
    {
        public ComponentDataObject(VIF vif)
            : base(DataObjectType.Default, 0, null, vif)
        {
        }

        public override DataObject MakeCopy(VIF vif)
        {
            var newDataObject = (ComponentDataObject)MemberwiseClone();
            DoMakeCopy(newDataObject);
            newDataObject.VIF = vif;
            return newDataObject;
        }

        /// <summary>
        /// Both failure paths throw rather than return null, so any caller of PortLabel has to be
        /// ready for VIFEditNoFieldException.
        /// </summary>
        private string GetStringValue(VIFId id)
        {
            IValidatable validatable;
            if (Validatables.TryGetValue(new ValidatableId(id), out validatable))
            {
                if (validatable is VIFFieldString)
                    return ((VIFFieldString)validatable).StringValue;
                throw new VIFEditNoFieldException(String.Format("ComponentDataObject field {0} is not a string field.", id));
            }
            throw new VIFEditNoFieldException(String.Format("ComponentDataObect does not contain {0} field.", id));
        }

        public string PortLabel
        {
            get { return GetStringValue(VIFId.Port_Label); }
        }
    }
}
