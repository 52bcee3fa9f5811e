/*
 * Logging options: stack-trace inclusion, detail level from normal to high debug, and when to show
 * a message box.
 */
using System.Windows;

namespace XmlVifEditor
{
    #region Log Enums
    public enum LogStackTrace
    {
        Default,
        Yes,
        No,
        LogOnly
    }
    public enum LogLevel
    {
        Normal,

        Verbose,

        DebugLow,

        DebugHigh
    }

    public enum LogMsgBox
    {
        Show,
        NoShow,
        ShowIfNoLog
    }
    #endregion
}
