/*
 * Runs each Pass/Fail self-test document from the resources through SchemaTests.Validate and
 * checks whether it counts as loaded. Loads treats a document as refused when parsing throws
 * XmlException, when any event has Error severity, or when the root element's namespace is neither
 * empty nor VIFXmlIo.VifUri. Warnings alone never refuse a document. The theory pairs each
 * resource member name with the outcome expected for it.
 */
using System.Xml;
using System.Xml.Schema;
using Xunit;

namespace XmlVifEditor.Tests
{
    /// <summary>
    /// The XML documents of the Pass/Fail self-test load or not as their items expect, read as
    /// XmlHandler.LoadVendorInfoFile reads them (XmlHandler itself logs through App, which needs WPF).
    /// </summary>
    public class SelfTestDocumentTests
    {
        /// <summary>
        /// True only when the text parses, raises no error-severity event and has a root in an
        /// accepted namespace.
        /// </summary>
        static bool Loads(string contents)
        {
            XmlDocument doc;
            System.Collections.Generic.List<ValidationEventArgs> events;
            try
            {
                // A parse failure leaves doc unset, so the catch must return before doc is read.
                events = SchemaTests.Validate(contents, out doc);
            }
            catch (XmlException)
            {
                return false;
            }
            // A root outside the VIF namespace may draw only a warning from the schema, which the
            // error filter below ignores, so the namespace is checked separately.
            string root = doc.DocumentElement.NamespaceURI;
            return !events.Exists(e => e.Severity == XmlSeverityType.Error) && (root == "" || root == VIFXmlIo.VifUri);
        }

        /// <summary>
        /// Several Bad_ documents load: their faults are outside what schema validation and the
        /// root namespace test check. Only the malformed, foreign-namespace and repeated-field
        /// documents are refused.
        /// </summary>
        [Theory]
        [InlineData("XML_Namespace_No_Prefix_xml", true)]
        [InlineData("XML_Namespace_Prefix_xml", true)]
        [InlineData("XML_Namespace_None_xml", true)]
        [InlineData("Bad_XML_Namespace_No_Prefix_xml", false)]
        [InlineData("Bad_XML_Namespace_Prefix_xml", false)]
        [InlineData("Bad_XML_Namespace_None_xml", false)]
        [InlineData("Bad_Schema_Namespace_No_Prefix_xml", false)]
        [InlineData("Bad_Schema_Namespace_Prefix_xml", false)]
        [InlineData("Bad_Schema_Namespace_None_xml", false)]
        [InlineData("XML_Other_Namespace_No_Prefix_xml", false)]
        [InlineData("XML_Other_Namespace_Prefix_xml", false)]
        [InlineData("XML_Other_Namespace_No_Prefix_Bad_Root_xml", false)]
        [InlineData("XML_Other_Namespace_Prefix_Bad_Root_xml", false)]
        [InlineData("XML_Other_Namespace_Child_No_Prefix_xml", false)]
        [InlineData("XML_Other_Namespace_Child_Prefix_xml", false)]
        [InlineData("Test__Retimer__Good__1_xml", true)]
        [InlineData("Test__Cable__Good__1_xml", true)]
        [InlineData("Test__Type_A__Good__1__dfp1_xml", true)]
        [InlineData("Test__Type_A__Bad__1__dfp1_xml", true)]
        [InlineData("Test__Type_A__Bad__2__dfp1_xml", true)]
        [InlineData("Test__Type_A__Bad__3__dfp1_xml", true)]
        [InlineData("Test__Type_A_Type_C__No_Host_Supports_USB_Data__1_xml", true)]
        [InlineData("Test__PD_Sink__Good__1__d_xml", true)]
        [InlineData("Test__DRP_Modes__Good__1__Port_xml", true)]
        [InlineData("Test__Retimer_Multi_In_xml", true)]
        [InlineData("Test__Legacy_Multi__Good_xml", true)]
        [InlineData("Test__Legacy_Multi__Bad_xml", true)]
        [InlineData("Test__Legacy_PD_Sink__Good__1_xml", true)]
        [InlineData("Test__Multi_DRP_Modes__Good_xml", true)]
        [InlineData("Test__Multi_DRP_Modes__Bad_xml", true)]
        [InlineData("Test__Multi_Cable_Modes_In_xml", true)]
        [InlineData("Test__Multi_gang__good__2_xml", true)]
        [InlineData("Test__Multi_gang__bad__2_xml", true)]
        [InlineData("Test__Legacy_Multi__Good_comments_xml", true)]
        [InlineData("Test__Multiple_Fields__Bad__1_xml", false)]
        [InlineData("Test__Multiple_Field_Groups__Bad__1_xml", false)]
        [InlineData("Test__Field_Order__Good_Original__1_xml", true)]
        [InlineData("Test__Field_and_Field_Group_Order__Good_Original__1_xml", true)]
        [InlineData("Test__Field_Group_Order__Good_Original__1_xml", true)]
        public void PassFailDocumentsLoadAsTheirItemsExpect(string member, bool loads)
        {
            // The document text is read by member name from the generated resource manager.
            Assert.Equal(loads, Loads(XmlVifEditorResource.ResourceManager.GetString(member)));
        }
    }
}
