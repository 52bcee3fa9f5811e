/*
 * Declares a base exception derived from Exception and three subclasses of it that add no members,
 * so callers can catch one specific kind or every editor error through the base type.
 */
using System;

namespace XmlVifEditor
{
    public class VIFEditorException : Exception
    {
        public VIFEditorException() { }
        public VIFEditorException(string msg) : base(msg) { }
        /// <summary>
        /// Passing the inner exception keeps the original cause reachable through InnerException.
        /// </summary>
        public VIFEditorException(string msg, Exception e) : base(msg, e) { }
    }

    /// <summary>
    /// Each subclass repeats the three base constructors, since C# constructors are not inherited.
    /// </summary>
    public class VIFEditDuplicateFieldException : VIFEditorException
    {
        public VIFEditDuplicateFieldException() { }
        public VIFEditDuplicateFieldException(string msg) : base(msg) { }
        public VIFEditDuplicateFieldException(string msg, Exception e) : base(msg, e) { }
    }

    public class VIFEditNoFieldException : VIFEditorException
    {
        public VIFEditNoFieldException() { }
        public VIFEditNoFieldException(string msg) : base(msg) { }
        public VIFEditNoFieldException(string msg, Exception e) : base(msg, e) { }
    }

    public class VIFEditBadArgumentsException : VIFEditorException
    {
        public VIFEditBadArgumentsException() { }
        public VIFEditBadArgumentsException(string msg) : base(msg) { }
        public VIFEditBadArgumentsException(string msg, Exception e) : base(msg, e) { }
    }
}
