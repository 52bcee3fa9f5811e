/*
 * Lists three kinds of conditional: value, options and action.
 */
using System;
using System.Xml.Serialization;

namespace XmlVifEditor
{
    #region Conditionals

    public enum ConditionalType
    {
        Value,
        Options,
        Action
    }
    #endregion
}
