using System;
using System.Collections.Generic;
using System.Linq;

using System.Windows;
using System.Windows.Controls;

namespace XmlVifEditor
{
    /// <summary>
    /// A class derived from the VIFField class to handle all numeric fields in the VIF.  This class assumes the field values
    /// are unsigned (non-negative) values.  (Two's complement values are currently not supported by this class, or by
    /// any of the parsing or output routines of this library.)
    /// </summary>
    public abstract class VIFFieldNumeric : VIFField
    {
        /// <summary>
        /// Sentinel meaning "no value". Because of this, -1 can never be stored as a real value.
        /// </summary>
        public const long NO_SELECTION = -1;

        /// <summary>
        /// Holds the unscaled number as read from the file. Subclasses may scale it into
        /// m_NumericValue later, for example in VIFFieldEdit.CalcFromRawInput.
        /// </summary>
        public long RawValueFromVif { get; set; } = NO_SELECTION;

        protected long m_NumericValue = NO_SELECTION;

        /// <summary>
        /// Create the VIFField.
        /// </summary>
        /// <param name="id">The id of this field.  See the definition of VIFId for supported field ids.</param>
        /// <param name="componentLevel">True if this field applies to component bundles, false if it applies to 
        /// master and dummy bundles.</param>
        /// <param name="allowedProductTypes">A list of VIF product ids for which this field should be displayed.
        /// See VIFProductTypes for valid product ids.</param>
        /// <param name="bundleType">The type of bundle (master, component, or dummy) with which this field is associated.</param>
        public VIFFieldNumeric(VIFId id, bool componentLevel, long[] allowedProductTypes,
                               BundleId bundleType, DataBundle container, bool hideIfNotRequired) :
                      base(id, componentLevel, allowedProductTypes, bundleType, container, hideIfNotRequired)
        {
        }

        /// <summary>
        /// Return a string describing this object.
        /// </summary>
        /// <returns>A string describing this object.</returns>
        public override string ToString()
        {
            return String.Format("{0}, Value = {1}", this.Id, ((NumericValue == NO_SELECTION) ? "<not set>" : NumericValue.ToString()));
        }

        public override bool IsEmpty()
        {
            return NumericValue == NO_SELECTION;
        }


        /// <summary>
        /// Bring the field's state up to date after its numeric value has changed.
        /// </summary>
        protected abstract void UpdateNumericValue();

        /// <summary>
        /// The subclass hook only runs when the value actually changes, so setting the same value
        /// again does not refresh the display.
        /// </summary>
        protected void UpdateNumericValue(long newValue)
        {
            if (newValue != m_NumericValue)
            {
                this.m_NumericValue = newValue;
                UpdateNumericValue();
            }
        }

        public override object FieldValue
        {
            get
            {
                return m_NumericValue;
            }

            set
            {
                // Only a boxed long is accepted. An int, for example, throws here. A null value
                // throws a NullReferenceException when the message is built, rather than this
                // exception.
                if (!(value is long))
                {
                    throw new VIFEditBadArgumentsException(String.Format("Bad type for a numeric field: {0}", 
                                                                         value.GetType()));
                }
                // This sets the backing field directly and does not call UpdateNumericValue, so a
                // bound control is not updated by this setter.
                m_NumericValue = (long)value;
            }
        }

        public long NumericValue
        {
            get
            {
                return (long)this.FieldValue;
            }

            set
            {
                this.FieldValue = value;
            }
        }

        public override bool ValueEqual(VIFField other)
        {
            VIFFieldNumeric otherNumeric = other as VIFFieldNumeric;

            if (otherNumeric == null)
            {
                return false;
            }

            return (this.NumericValue == otherNumeric.NumericValue);
        }

        protected override bool IsClear()
        {
            return (NumericValue == NO_SELECTION);
        }

        public abstract void SetOptions(IEnumerable<Int64> choices);

        public override void SetValue(object value)
        {
            // A single value is applied as a one-item option list. The cast throws unless the
            // object is a boxed long.
            this.SetOptions(new Int64[] { (Int64)value });
        }

        public abstract string GetStringRepresentation(string failStr);

    }
}
