/*
 * Loads Vendor Info File XML text with XSD validation against a schema built once in the
 * constructor, which throws if the embedded schema reports errors. LoadVendorInfoFile resets
 * per-load state and creates a validating reader whose parser context makes the VIF namespace the
 * default. It then loads the text into an XmlDocument and grades the result as Success, Warning or
 * Error. Validation events raised during reading feed m_LoadStatus and m_SchemaErrors through
 * VifValidationEventHandler, and a finally block copies both to the out parameters. Error returns
 * null, and Warning returns the document along with its messages. Because that state lives on the
 * instance, each instance should run one load at a time.
 */
namespace XmlVifEditor
{
    using System;
    using System.IO;
    using System.Xml;
    using System.Xml.Schema;

    public class XmlHandler
    {
        public enum LoadStatus
        {
            Success,
            Warning,
            Error
        };

        /// <summary>
        /// m_SchemaSetValidationSuccessful starts true and only SchemaSetValidationCallback clears
        /// it. m_ValidationSuccessful is reset for each load and cleared by any validation event,
        /// warnings included.
        /// </summary>
        private XmlSchemaSet m_SchemaSet;
        private string m_SchemaSetInitializationErrors = "";
        private bool m_ValidationSuccessful;
        private bool m_SchemaSetValidationSuccessful = true;
        /// <summary>
        /// Within one load this status only rises, from Success to Warning to Error.
        /// </summary>
        private LoadStatus m_LoadStatus;
        private string m_SchemaErrors = "";

        public XmlHandler()
        {
            var schemaText = XmlVifEditorResource.VendorInfoFileSchema;
            if (!this.UpdateSchemaSet(schemaText))
            {
                var msg = "Couldn't load Vendor Info File XML Schema Definition:\n\n" + this.m_SchemaSetInitializationErrors;
                App.Log(msg, LogLevel.Normal, LogMsgBox.NoShow);
                throw new VIFEditorException(msg);
            }

            App.Log("XML Schema Definition (XSD) for Vendor Info File loaded.", LogLevel.Normal, LogMsgBox.NoShow);
        }

        /// <summary>
        /// Walks the inner-exception chain, putting each message on its own indented line. For
        /// example, outer "A" with inner "B" gives "\n    A\n    B".
        /// </summary>
        private static string FullExceptionMessages(Exception e)
        {
            var messages = "";
            while (e != null)
            {
                messages += "\n    " + e.Message;
                e = e.InnerException;
            }

            return messages;
        }

        /// <summary>
        /// Each schema error is logged and appended to the previous ones with a separating newline,
        /// which leaves a blank line between entries because each entry ends in a newline.
        /// </summary>
        private void SchemaSetValidationCallback(object sender, ValidationEventArgs e)
        {
            var error = "Schema Set Initialization Error: " + XmlHandler.FullExceptionMessages(e.Exception) + "\n";
            App.Log(error, LogLevel.Normal, LogMsgBox.NoShow);
            if (!string.IsNullOrEmpty(this.m_SchemaSetInitializationErrors))
            {
                this.m_SchemaSetInitializationErrors += "\n";
            }

            this.m_SchemaSetInitializationErrors += error;
            this.m_SchemaSetValidationSuccessful = false;
        }

        private static XmlReader MakeXMLReader(string contents, XmlReaderSettings settings)
        {
            return XmlReader.Create(new StringReader(contents), settings);
        }

        private bool UpdateSchemaSet(string schemaText)
        {
            try
            {
                var xmlSchemaSet = new XmlSchemaSet();
                var settings = new XmlReaderSettings();
                var xmlReader = MakeXMLReader(schemaText, settings);
                // The handler must be attached before Add, so that problems found while the schema
                // is added reach the callback.
                xmlSchemaSet.ValidationEventHandler += this.SchemaSetValidationCallback;
                xmlSchemaSet.Add(null, xmlReader);
                this.m_SchemaSet = xmlSchemaSet;
                // The set is stored even when the callback has cleared the flag during Add. The
                // caller learns of failure only from the returned value.
                return this.m_SchemaSetValidationSuccessful;
            }
            catch (XmlException ex)
            {
                App.Log("XML Schema Load Error: " + ex.Message, LogLevel.Normal, LogMsgBox.NoShow);
            }

            return false;
        }

        /// <summary>
        /// The new message is placed before any earlier ones. VifValidationEventHandler appends
        /// instead, so summary lines end up above the detailed validation messages.
        /// </summary>
        private void AppendSchemaMessage(string text)
        {
            var msg = this.MakeAndLogEventString(this.m_LoadStatus, text);
            this.m_SchemaErrors = this.ConcatenateWithNewline(msg, this.m_SchemaErrors);
        }

        public XmlDocument LoadVendorInfoFile(string contents, out string errorMessage, out LoadStatus status, string originLabel = null)
        {
            // Clears the previous load's messages and status, because both persist on the instance
            // between calls.
            errorMessage = m_SchemaErrors = string.Empty;
            this.m_LoadStatus = LoadStatus.Success;
            if (string.IsNullOrEmpty(originLabel))
            {
                originLabel = "<No origin specified>";
            }

            XmlDocument xmldoc;

            try
            {
                XmlReader reader = null;

                var settings = new XmlReaderSettings
                {
                    Schemas = this.m_SchemaSet,
                    ValidationType = ValidationType.Schema,
                    NameTable = new NameTable()
                };

                // Elements without an xmlns declaration are read in the VIF namespace through this
                // context.
                var nsmgr = new XmlNamespaceManager(settings.NameTable);
                nsmgr.AddNamespace("", "http://usb.org/VendorInfoFile.xsd");
                var context = new XmlParserContext(settings.NameTable, nsmgr, "", XmlSpace.Default);

                settings.ValidationEventHandler += this.VifValidationEventHandler;
                // Warnings are reported too; without this flag the handler could never set
                // Warning.
                settings.ValidationFlags |= XmlSchemaValidationFlags.ReportValidationWarnings;
                try
                {
                    this.m_ValidationSuccessful = true;
                    reader = XmlReader.Create(new StringReader(contents), settings, context);
                    if (!this.m_ValidationSuccessful || reader == null)
                    {
                        this.AppendSchemaMessage($"Unable to create XmlReader for VIF '{originLabel}'.");
                        // Only an Error status stops here. Under Warning the load continues with
                        // the message recorded.
                        if (this.m_LoadStatus == LoadStatus.Error)
                        {
                            return null;
                        }
                    }
                }
                catch (Exception ex)
                {
                    this.m_LoadStatus = LoadStatus.Error;
                    this.AppendSchemaMessage($"Unable to create XmlReader for VIF '{originLabel}':  {XmlHandler.FullExceptionMessages(ex)}");
                    return null;
                }

                xmldoc = new XmlDocument();

                try
                {
                    // Load pulls the document through the validating reader, so schema events fire
                    // during this call.
                    xmldoc.Load(reader);
                    reader.Close();

                    // After loading, warnings still return the document with Warning status and
                    // their messages, while any error returns null.
                    if (!this.m_ValidationSuccessful)
                    {
                        this.AppendSchemaMessage($"Unable to load '{originLabel}' into XmlDocument.");
                        if (this.m_LoadStatus == LoadStatus.Error)
                        {
                            return null;
                        }
                    }

                    var root = xmldoc.DocumentElement;
                    // An empty namespace passes this check as well as the VIF URI; any other root
                    // namespace is an Error.
                    if (!string.IsNullOrEmpty(root.NamespaceURI) && root.NamespaceURI != "http://usb.org/VendorInfoFile.xsd")
                    {
                        this.m_LoadStatus = LoadStatus.Error;
                        var msg = this.MakeAndLogEventString(this.m_LoadStatus, $"Unexpected root namespace URI \"{root.NamespaceURI}\".");
                        this.m_SchemaErrors = this.ConcatenateWithNewline(msg, this.m_SchemaErrors);
                        return null;
                    }
                }
                catch (Exception ex)
                {
                    this.m_LoadStatus = LoadStatus.Error;
                    // The suffix reads "\n Schema Errors" when earlier messages exist. Those
                    // messages then follow it, because AppendSchemaMessage puts the new text
                    // first.
                    this.AppendSchemaMessage(
                        $"Exception caught: Unable to load '{originLabel}' into XmlDocument: {XmlHandler.FullExceptionMessages(ex)}{(string.IsNullOrEmpty(this.m_SchemaErrors) ? "." : "\n Schema Errors")}");
                    return null;
                }
            }
            finally
            {
                // Runs on every exit, including the early null returns, so the out parameters
                // always carry the final status and the accumulated messages.
                status = this.m_LoadStatus;
                errorMessage = this.m_SchemaErrors;
            }

            return xmldoc;
        }

        /// <summary>
        /// Null counts as empty, and the newline is added only when both sides have text. For
        /// example, ("a", "") gives "a" and ("a", "b") gives "a\nb".
        /// </summary>
        private string ConcatenateWithNewline(string first, string second)
        {
            var separator = string.IsNullOrEmpty(first) || string.IsNullOrEmpty(second) ? "" : "\n";
            return (first ?? string.Empty) + separator + (second ?? string.Empty);
        }

        /// <summary>
        /// Prefixes the status name, giving text such as "Warning: …", and logs it before returning
        /// it.
        /// </summary>
        private string MakeAndLogEventString(LoadStatus status, string text)
        {
            var eventString = string.Format("{0}: {1}", status, text);
            App.Log(eventString, LogLevel.Normal, LogMsgBox.NoShow);
            return eventString;
        }

        /// <summary>
        /// A warning raises Success to Warning but never lowers an Error, and any other severity
        /// sets Error. Each message is prefixed with the status after this update and appended, so
        /// messages stay in the order the events occurred.
        /// </summary>
        private void VifValidationEventHandler(object sender, ValidationEventArgs e)
        {
            this.m_ValidationSuccessful = false;
            if (e.Severity == XmlSeverityType.Warning)
            {
                if (this.m_LoadStatus == LoadStatus.Success)
                {
                    this.m_LoadStatus = LoadStatus.Warning;
                }
            }
            else if (this.m_LoadStatus != LoadStatus.Error)
            {
                this.m_LoadStatus = LoadStatus.Error;
            }

            var msg = this.MakeAndLogEventString(this.m_LoadStatus, e.Message);
            this.m_SchemaErrors = this.ConcatenateWithNewline(this.m_SchemaErrors, msg);
        }
    }
}
