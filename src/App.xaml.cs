using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Windows;
using static XmlVifEditor.ApplicationVersion;

namespace XmlVifEditor
{
    // We have to create an Application subclass called App in the XmlVifEditor namespace in
    // order to hook up VS Designer
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {

        /// <summary>
        /// Null until Application_Startup builds it, so every static Log wrapper uses ?. and
        /// silently drops messages logged before that point.
        /// </summary>
        private static Logger TheLogger;

        /// <summary>
        /// Captured once at startup so later changes of the working directory don't move what the
        /// app treats as its home directory.
        /// </summary>
        public static string AppDirectory { get; private set; }


        /// <summary>
        /// Produces text such as "Version 3.00" once the minor part is set to two digits.
        /// </summary>
        private const string SpecFormat = "Version {0}";

        // Current version of the VIF spec supported by the program
        public static VersionNumber AppSpecificationVersion { get; } = new VersionNumber(XmlVifEditorResource.AppSpecVersion);

        // Current version of the VIF spec the document supports
        public static VersionNumber DocSpecificationVersion { get; set; }

        public static VIF VIF { get; set; }

        /// <summary>
        /// Reads DocSpecificationVersion, which stays null until UpdateDocVersionNumbers runs at
        /// startup.
        /// </summary>
        public static string DocSpecVersionString { get { return string.Format(SpecFormat, DocSpecificationVersion); } }

        // Vendor, name and verision of the application, specified in
        // XmlVifEditorResource.resx.
        public static readonly string AppVendor 
            = XmlVifEditorResource.AppVendor;
        public static readonly string AppName 
            = XmlVifEditorResource.AppName;
        public static readonly VersionNumber AppVersion 
            = new VersionNumber(XmlVifEditorResource.AppVersion);

        // Getter for AppVersion for use in destinations (such as WPF XAML Bindings) that
        // can't utilize the static member export above
        public static ApplicationVersion ApplicationVersion { get { return m_AppVersion; } }
        /// <summary>
        /// Static accessors over m_AppVersion so XAML bindings can reach the running app's vendor,
        /// name and version text.
        /// </summary>
        public static string AppVersionDescription { get { return m_AppVersion.ToString(); } }
        public static ApplicationVersion DocAppVersion { get; set; }
        /// <summary>
        /// Throws if DocAppVersion is null, so a loaded document must set it before this is read.
        /// </summary>
        public static string DocVersionDescription { get { return DocAppVersion.ToString(); } }

        // Represents the version of the running app that created the
        // currently loaded VIF document. The DocAppVersion is saved in
        // the VIF as an Appendix to the VIF Header. This data is what is shown
        // in the status strip in the lower right of main window.
        private static readonly ApplicationVersion m_AppVersion
            = new ApplicationVersion(AppVendor, AppName, AppVersion);

        /// <summary>
        /// Records which app version created the loaded document, parsed from its stored
        /// description.
        /// </summary>
        public static void SetDocCreatedVersion(string desc)
        {
            App.DocAppVersion = new ApplicationVersion(desc);
        }

        public static void SetDocCreatedVersion(string vendor, string name, VersionNumber version)
        {
            App.DocAppVersion = new ApplicationVersion(vendor, name, version);
        }

        /// <summary>
        /// Resets both document versions to the running app's versions, as for a new document or
        /// before saving.
        /// </summary>
        public static void UpdateDocVersionNumbers()
        {
            DocSpecificationVersion = AppSpecificationVersion;
            DocAppVersion = m_AppVersion;
        }

        /// <summary>
        /// Only versions with at least two parts get a minor format; with "00", a minor of 5 shows
        /// as "05".
        /// </summary>
        public static void SetSpecFormatSpecifier(VersionNumber specVersion)
        {
            if(specVersion?.Numbers!=null && specVersion.Numbers.Count > 1)
            {
                specVersion.SetFormatSpecifier(1, "00");   // format the minor value as 2-digit decimal number
            }
        }


        public static XmlHandler XmlHandler { get; private set; }

        /// <summary>
        /// Any value whose first character isn't '0' counts as yes, so "0", "00" and "0no" are no
        /// while "1", "yes" and "no" are yes. Unset, empty or unreadable gives false.
        /// </summary>
        public static bool ReadYesNoEnvironmentVariable(string name, out VIFEditorException exception)
        {
            string text;

            exception = null;
            text = ReadEnvironmentVariable(name, out exception);
            if (exception != null || string.IsNullOrEmpty(text))
            {
                return false;
            }
            return (text[0] == '0' ? false : true);
        }

        /// <summary>
        /// Never throws; on failure it returns null and reports the cause through exception so
        /// startup can log it once the logger exists.
        /// </summary>
        public static string ReadEnvironmentVariable(string name, out VIFEditorException exception)
        {
            string val = null;
            exception = null;
            try
            {
                val = Environment.GetEnvironmentVariable(name);
            }
            catch (Exception ex)
            {
                exception = new VIFEditorException(string.Format("Couldn't get Environment Variable: {0}.", name), ex);
            }
            return val;
        }

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            try
            {
                // Read before anything else so the logger and later code agree on the starting
                // directory.
                AppDirectory = System.IO.Directory.GetCurrentDirectory();    // Just in case application later changes directory

                // Get log level from env variable
                LogLevel logLevel = LogLevel.Normal;
                string logLevelText;
                VIFEditorException environmentVariableException;
                logLevelText = ReadEnvironmentVariable("VIF_EDITOR_LOG_LEVEL", out environmentVariableException);
                string logLevelWarning = string.Empty;
                if (environmentVariableException != null)
                {
                    logLevelWarning = "Environment Variable Read Failure.";
                }
                else if (!string.IsNullOrEmpty(logLevelText))
                {
                    int val = 0;
                    if (int.TryParse(logLevelText, out val))
                    {
                        // Any integer is accepted and cast without a range check, so values
                        // outside the LogLevel members still filter by numeric comparison in
                        // Logger.Log.
                        logLevel = (LogLevel)val;
                    }
                    else
                    {
                        logLevelWarning = string.Format("Invalid Log Level: {0}.", logLevelText);
                    }
                }
                else
                {
                    logLevelWarning = "Log Level not set.";
                }
                if (!string.IsNullOrEmpty(logLevelWarning))
                {
                    // The format string has no placeholder, so logLevel isn't inserted; the actual
                    // level is logged separately below.
                    logLevelWarning += string.Format("  Setting log level to default.", logLevel);
                }

                // Formats the supported spec version's minor part as two digits before
                // UpdateDocVersionNumbers copies it into the document version.
                AppSpecificationVersion.SetFormatSpecifier(1,"00");

                UpdateDocVersionNumbers();  // Initialize app version and doc version to same

                // The warnings gathered above are only logged after this point because Log does
                // nothing while TheLogger is null.
                TheLogger = new Logger(logLevel);
                Log($"{AppVersionDescription} started.");
                if (!string.IsNullOrEmpty(logLevelWarning))
                {
                    Log(logLevelWarning);
                }
                if (environmentVariableException != null)
                {
                    Log(environmentVariableException);
                }
                Log(string.Format("Setting log level to {0}.", logLevel.ToString()));

                XmlHandler = new XmlHandler();
                VIF = new VIF(VIFDefs.ComponentList);
                MainWindow mw = new MainWindow(new VifViewModel(VIF));
                mw.Show();
            }
            catch (Exception ex)
            {
                // If the logger was never built, Log would be a no-op, so the error is shown
                // directly instead.
                if( TheLogger != null)
                {
                    Log(ex,"Fatal Error", LogLevel.Normal, LogMsgBox.Show);
                }
                else
                {
                    MessageBox.Show(ex.Message,"Fatal Error");
                }
                // Exit code 1 reports the failed startup; Application_Exit still runs and logs the
                // exit.
                Shutdown(1);
            }
        }

        private void Application_Exit(object sender, ExitEventArgs e)
        {
            Log("VIF Editor Application exiting.");
        }

        /// <summary>
        /// Does nothing before the main window exists. A null or empty file name leaves only the
        /// version text; otherwise a "*" after the name marks unsaved changes.
        /// </summary>
        public static void UpdateMainWindowTitle(string fileName, bool dirty)
        {
            if (Application.Current?.MainWindow == null)
            {
                return;
            }
            string dirtyMark = dirty ? "*" : "";
            string fileText = string.IsNullOrEmpty(fileName) ? "" : $" - [{fileName}{dirtyMark}]";
            Application.Current.MainWindow.Title = $"{AppVersionDescription}{fileText}";
        }

        #region Logging
        /// <summary>
        /// All wrappers force NoThrow so logging never raises into callers; only the final overload
        /// lets the caller choose.
        /// </summary>
        public static void Log(string msg, LogLevel logLevel = LogLevel.Normal, LogMsgBox showMessageBox = LogMsgBox.NoShow)
        {
            TheLogger?.Log(null, msg, null, logLevel, showMessageBox, HandleException.NoThrow);
        }
        public static void Log(string msg, string caption, LogLevel logLevel = LogLevel.Normal, LogMsgBox showMessageBox = LogMsgBox.NoShow)
        {
            TheLogger?.Log(null, msg, caption, logLevel, showMessageBox, HandleException.NoThrow);
        }
        public static void Log(Exception e, LogLevel logLevel = LogLevel.Normal, LogMsgBox showMessageBox = LogMsgBox.NoShow)
        {
            TheLogger?.Log(e, null, null, logLevel, showMessageBox, HandleException.NoThrow);
        }
        public static void Log(Exception e, string caption, LogLevel logLevel = LogLevel.Normal, LogMsgBox showMessageBox = LogMsgBox.NoShow)
        {
            TheLogger?.Log(e, null, caption, logLevel, showMessageBox, HandleException.NoThrow);
        }
        public static void Log(Exception e, string text, string caption, LogLevel logLevel = LogLevel.Normal, LogMsgBox showMessageBox = LogMsgBox.NoShow)
        {
            TheLogger?.Log(e, text, caption, logLevel, showMessageBox, HandleException.NoThrow);
        }
        public static void Log(Exception e, string text, string caption, LogLevel logLevel, LogMsgBox showMessageBox, HandleException handleException, LogStackTrace logStackTrace = LogStackTrace.Default)
        {
            TheLogger?.Log(e, text, caption, logLevel, showMessageBox, handleException, logStackTrace);
        }

        public static void StartLogOpenMode()
        {
            TheLogger?.StartLogOpenMode();
        }

        public static void StopLogOpenMode()
        {
            TheLogger?.StopLogOpenMode();
        }

        /// <summary>
        /// One timestamped file per session, written under lockObject. After any write failure
        /// m_FileGood turns false and later writes stop for the rest of the session.
        /// </summary>
        private class Logger
        {
            private const string m_LogDirName = ".VIFLogs";     // Name to use when making subdirectory to hold log file
            private readonly string m_FileName;  // Name of the log file we are writing
            private StreamWriter m_StreamWriter;
            private bool m_KeepLogOpen;
            private bool m_FileGood;
            public LogLevel LogLevel { get; }
            private bool OutputStackTrace { get; set; }
            private bool LogToVisualStudioOutput { get; set; }

            private readonly object lockObject = new object();

            public Logger(LogLevel logLevel)
            {
                bool logDirOK = false;
                bool logDirCreated = false;
                string dirName = string.Empty;
                VIFEditorException stackTraceVarException;
                // Read before the log file exists, so any read errors are held and written once
                // the file is known to be good.
                OutputStackTrace = ReadYesNoEnvironmentVariable("VIF_EDITOR_STACK_TRACE", out stackTraceVarException);
                VIFEditorException logToVSOutputVarException;
                LogToVisualStudioOutput = ReadYesNoEnvironmentVariable("VIF_EDITOR_LOG_TO_VS_OUTPUT", out logToVSOutputVarException);

                try
                {
                    lock (lockObject)
                    {
                        LogLevel = logLevel;

                        dirName = System.IO.Directory.GetCurrentDirectory() + @"\" + m_LogDirName;
                        // A file named like the log directory blocks creating it, so logs go to
                        // the working directory itself.
                        if (System.IO.File.Exists(dirName))     // Directory already exists as a file?  BAD!!
                        {
                            dirName = System.IO.Directory.GetCurrentDirectory();     // Give up on using separate log directory, and log to the current working directory
                        }
                        else if (!System.IO.Directory.Exists(dirName))
                        {
                            if (System.IO.Directory.CreateDirectory(dirName).Exists)
                            {
                                logDirCreated = true;
                                logDirOK = true;
                            }
                            else
                            {
                                dirName = System.IO.Directory.GetCurrentDirectory();  // Call was made to create the directory failed, use current working directory
                            }
                        }
                        else
                        {
                            logDirOK = true;
                        }

                        // Make the name of the file we'll use be the current time:
                        m_FileName = dirName + @"\" + GetTimeString() + " VIF Editor.log";

                        // If file with the current time already exists, don't touch it, as we want
                        // to check exception conditions below.  Instead, just start adding to it:
                        if (!File.Exists(m_FileName))
                        {
                            // Creates an empty file and releases the handle at once; each write
                            // reopens it in append mode.
                            using (File.Create(m_FileName))
                            {
                            }
                        }

                        m_FileGood = true;
                    } // lock
                }
                catch (Exception ex)
                {
                    // No message box is shown or file written here, apart from the failure box,
                    // and m_FileGood stays false so later logging is skipped.
                    LogFailureMessage("create", null, ex);
                }


                if (m_FileGood)
                {
                    if (logDirCreated)
                    {
                        Log(null, "Created Log subdirectory: " + dirName, null, LogLevel.Normal, LogMsgBox.NoShow, HandleException.NoThrow);
                    }

                    if (!logDirOK)
                    {
                        var msg = "Couldn't create Log directory.  Generating log file in current working directory: " + dirName;
                        Log(null, msg, null, LogLevel.Normal, LogMsgBox.NoShow, HandleException.NoThrow);
                        MessageBox.Show(msg, "VIF Editor", MessageBoxButton.OK, MessageBoxImage.Warning);
                    }

                    // Turned on for the next few messages so the settings report always reaches
                    // the debugger output, then restored.
                    var outputVis = LogToVisualStudioOutput;
                    LogToVisualStudioOutput = true;

                    if ( stackTraceVarException != null)
                    {
                        Log(stackTraceVarException, null, null, LogLevel.Normal, LogMsgBox.NoShow, HandleException.NoThrow, LogStackTrace.Yes);
                    }

                    Log(null, string.Format("Include stack trace in log: {0}.", OutputStackTrace), null, LogLevel.Normal, LogMsgBox.NoShow, HandleException.NoThrow, LogStackTrace.Yes);

                    if (logToVSOutputVarException != null)
                    {
                        Log(logToVSOutputVarException, null, null, LogLevel.Normal, LogMsgBox.NoShow, HandleException.NoThrow, LogStackTrace.Yes);
                    }

                    Log(null, string.Format("Output Log to Visual Studio Output Window: {0}.", LogToVisualStudioOutput), null, LogLevel.Normal, LogMsgBox.NoShow, HandleException.NoThrow, LogStackTrace.Yes);

                    LogToVisualStudioOutput = outputVis;
                }
            }

            /// <summary>
            /// Starts a mode where we don't close and reopen log file
            /// every time a message hsa to be written.  Useful for intensive
            /// logging scenarios.  Call StopLogOpenMode() when done.
            /// </summary>
            public void StartLogOpenMode()
            {
                // With a failed log file, open mode is never entered, so Log keeps skipping
                // writes.
                if (!m_FileGood)
                {
                    return;
                }
                lock (lockObject)
                {
                    if (m_StreamWriter != null)
                    {
                        m_StreamWriter.Close();
                    }
                    // While this mode is on, Log writes through this one writer instead of
                    // reopening the file for each message.
                    m_StreamWriter = new StreamWriter(new FileStream(m_FileName, FileMode.Append));
                    m_KeepLogOpen = true;
                }
            }


            /// <summary>
            /// Stops mode started by StartLogOpenMode().
            /// </summary>
            public void StopLogOpenMode()
            {
                // A writer left open by a write that failed is still closed.
                if (!m_FileGood && m_StreamWriter == null)
                {
                    return;
                }
                lock (lockObject)
                {
                    if (m_StreamWriter != null)
                    {
                        m_StreamWriter.Close();
                    }
                    // Cleared so a later Start doesn't close an already closed writer.
                    m_StreamWriter = null;
                    m_KeepLogOpen = false;
                }
            }

            /// <summary>
            /// Format the current date + time for inclusion in a logging message.
            /// </summary>
            private static string GetTimeString()
            {
                // Used for both file names and line stamps; one-second resolution means two
                // sessions started in the same second share a file.
                return DateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss");
            }

            /// <summary>
            /// Extract a recursive set of messages from an exception into a string,
            /// including the exception type, a message, and a stack trace.  If any
            /// inner exceptions are found, recursively indent and output their information
            /// as well.
            /// The convention is for outer exceptions to contain information that's more
            /// specific to the context of the exception, and inner exceptions give details
            /// of what exactly went wrong.
            /// </summary>
            /// <param name="e">Exception where the stack trace begins.</param>
            /// <param name="outputStackTrace">Include the stack trace associated with the exception(s)</param>
            /// <param name="logStackTrace">If Yes, include the stack trace associated with the exception(s)</param>
            /// <returns>string containing the exception message(s) and optional stack traces</returns>
            public static string GetFullExceptionText(Exception e, bool outputStackTrace, LogStackTrace logStackTrace)
            {
                // Returns empty text for no exception, which Log uses to tell a text-only message
                // from one with an exception.
                if (e == null)
                {
                    return string.Empty;
                }

                string ExceptionString(Exception ei, bool ost, LogStackTrace lsti)
                {
                    string exceptionText = $"{ei.GetType()}: {ei.Message ?? "<No Exception Message>"}";

                    // Include Stack Trace
                    // We'll log 
                    // --------- if lsti == LogStackTrace.Yes
                    //        OR
                    //           if lsti == LogStackTrace.Default AND 
                    //           if ost == true
                    if ( (lsti == LogStackTrace.Yes) ||
                         (lsti == LogStackTrace.Default && ost == true))
                    {
                        exceptionText += "\n--- STACK TRACE START ---\n" + ei.StackTrace + "\n--- STACK TRACE END ---\n";
                    }

                    return exceptionText;
                }

                string returnString = ExceptionString(e, outputStackTrace, logStackTrace);
                // Walks the inner-exception chain, one line block per level, outermost first.
                while (e.InnerException != null)
                {
                    e = e.InnerException;
                    returnString += "\n" + ExceptionString(e, outputStackTrace, logStackTrace);
                }

                return returnString;
            }

            /// <summary>
            /// The consumer of the Logger class is allowed to embed newlines in the logging
            /// text they pass in.  The underlying system wants to see \r\n in the text,
            /// so make sure the newlines end up in the correct format.
            /// </summary>
            /// <param name="msg">Text original text file consumer passed in</param>
            /// <returns>string possibly updated string with proper newline terminator characters.</returns>
            private string UpdateNewlines(string msg)
            {
                // "\r\n" already in the text is taken as one newline.
                string[] tokens = msg.Replace("\r\n", "\n").Split('\n');
                string returnVal = tokens[0];
                if (tokens.Count() > 1)
                {
                    for (int ii = 1; ii < tokens.Count(); ii++)
                    {
                        returnVal += "\r\n" + tokens[ii];
                    }
                }

                return returnVal ?? "";
            }

            private void DoWriteLine(StreamWriter stream, LogLevel level, string text)
            {
                string str = UpdateNewlines(text);

                stream.WriteLine($"{ GetTimeString() } - Level { level }: { str }");
            }

            /// <summary>
            /// Logs a message to the Logger's log file.  If logging fails for any
            /// reason, no exception will be thrown to caller.  Logging can also fail
            /// if the log file could not be created (most likely due to lack of write
            /// permissions on the executable's working directory).  If the file can't
            /// be created, we'll marked the logging system as non-functional and all
            /// subsequent attempts to log anything will also fail.
            /// </summary>
            /// <param name="e">Exception to write to log, null if no exception passed</param>
            /// <param name="text">Optional text to write to log</param>
            /// <param name="caption">Optional caption to use in message box if show parameter is enabled</param>
            /// <param name="logLevel">Logging level of text this call is requesting</param>
            /// <param name="showMessageBox">If true, bring up a message box telling user about the problem.</param>
            /// <param name="handleException">If Throw, and exception occurred, throw it back to caller after logging it.</param>
            public void Log(Exception e, string text, string caption, LogLevel logLevel, LogMsgBox showMessageBox, HandleException handleException, LogStackTrace logStackTrace = LogStackTrace.Default)
            {
                Exception logException = null;

                // Will this message be even be logged, give Logger's log level?
                if (logLevel > LogLevel)
                {
                    // No.. just return.
                    return;
                }

                // When the file is bad, the call still goes on only if a message box might be
                // shown.
                if (!m_FileGood && showMessageBox == LogMsgBox.NoShow)
                {
                    // No point in going through the motions of logging if the file
                    // is definitely not good and no one will see a failure about it.
                    return;
                }

                string eText = GetFullExceptionText(e, OutputStackTrace, logStackTrace);

                if (text == null)
                {
                    // A text-only call with null text logs a placeholder; with an exception it
                    // logs just the exception text.
                    text = string.IsNullOrEmpty(eText) ? "<Empty log message>" : string.Empty;
                }
                // The newline is added only when both parts are present, so neither a leading nor
                // a trailing newline appears.
                text += (string.IsNullOrEmpty(text) || string.IsNullOrEmpty(eText) ? string.Empty : "\n") + eText;
                                
                lock (lockObject)
                {
                    try
                    {
                        if (m_FileGood)
                        {
                            if (m_KeepLogOpen)
                            {
                                DoWriteLine(m_StreamWriter, logLevel, text);
                            }
                            else
                            {
                                using (var stream = new StreamWriter(new FileStream(m_FileName, FileMode.Append)))
                                {
                                    DoWriteLine(stream, logLevel, text);
                                    stream.Close();
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        m_FileGood = false;  // We're screwed, mark the log as not available
                        logException = ex;   // Save off exception, as possibly handle via MessageBox based on caller's parameters
                    }
                } // lock


                // Put up message box if requested.  This might happen for all requests to
                // log, or only if the log infrastructure itself has failed.
                if (showMessageBox == LogMsgBox.Show || (!m_FileGood && showMessageBox == LogMsgBox.ShowIfNoLog) || logException != null)
                {
                    if (logException != null)
                    {
                        LogFailureMessage("update", text, logException, e);
                    }
                    else
                    {
                        MessageBox.Show(text, String.IsNullOrEmpty(caption) ? "Log Message" : caption);
                    }
                }

                // Throw exception back to caller if that was requested and an exception was provided for logging
                if (handleException == HandleException.Throw && e != null)
                {
                    // A rethrow with "throw e" resets the stack trace to this point.
                    throw e;
                }
            } // Log

            private void LogFailureMessage(string action, string text, Exception logException, Exception exceptionParam = null)
            {
                string UnwindException(Exception e)
                {
                    // Note: can't call LogFailureMessage here, since that in itself
                    // could cause an exception and this would go infinite
                    string str = string.Empty;
                    // Uses only MessageBox, with no logging, because logging is what failed.
                    while (e != null)
                    {
                        str += $"\n  ERROR: (type: {e.GetType()}): {e.Message}";
                        e = e.InnerException;
                    }
                    return str;
                }

                string LogMessage = "Cannot " + action + " log file '" + m_FileName + "'. Logging will be turned off.";

                if (!string.IsNullOrEmpty(text))
                {
                    LogMessage += "\nLog parameter: Text:  " + text;
                }

                LogMessage += UnwindException(logException);

                if (exceptionParam != null)
                {
                    LogMessage += "\nALog parameter: exception:";
                    LogMessage += UnwindException(exceptionParam);
                }
                MessageBox.Show(LogMessage, "Log " + action + " failure");
            }
        } // class Logger
        #endregion
    }
}
