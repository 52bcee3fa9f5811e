/*
 * Pairs an obsolete field id with its type, and holds a field value that is either a string or a
 * number.
 */
using System;

namespace XmlVifEditor
{
    public struct ObsoleteFieldAndType
    {
        public ObsoleteVIFId ObsoleteId;
        public ObsoleteFieldType Type;

        public ObsoleteFieldAndType(ObsoleteVIFId id, ObsoleteFieldType type)
        {
            this.ObsoleteId = id;
            this.Type = type;
        }
    }
    
    //for those fields which are one or the other (or neither)
    public class ObsoleteVifFields
    {
        public string StringValue { get;}
        public long NumericValue { get; }

        /// <summary>
        /// Only the public constructors reach this one, so a string value leaves NumericValue at -1
        /// and a numeric value leaves StringValue null.
        /// </summary>
        private ObsoleteVifFields(string sv, long nv)
        {
            this.StringValue = sv;
            this.NumericValue = nv;
        }

        public ObsoleteVifFields(string sv) : this(sv, -1) { }

        public ObsoleteVifFields(long nv) : this(null, nv) { }
    }
}
