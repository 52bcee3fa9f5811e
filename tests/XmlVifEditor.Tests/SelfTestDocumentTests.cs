using System.IO;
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
        static bool Loads(string contents)
        {
            var schemas = new XmlSchemaSet();
            schemas.Add(null, XmlReader.Create(new StringReader(XmlVifEditorResource.VendorInfoFileSchema)));
            var settings = new XmlReaderSettings { Schemas = schemas, ValidationType = ValidationType.Schema, NameTable = new NameTable() };
            settings.ValidationFlags |= XmlSchemaValidationFlags.ReportValidationWarnings;
            bool error = false;
            settings.ValidationEventHandler += (s, e) => error |= e.Severity == XmlSeverityType.Error;
            var nsmgr = new XmlNamespaceManager(settings.NameTable);
            nsmgr.AddNamespace("", VIFXmlIo.VifUri);
            var doc = new XmlDocument();
            try
            {
                doc.Load(XmlReader.Create(new StringReader(contents), settings, new XmlParserContext(settings.NameTable, nsmgr, "", XmlSpace.Default)));
            }
            catch (XmlException)
            {
                return false;
            }
            string root = doc.DocumentElement.NamespaceURI;
            return !error && (root == "" || root == VIFXmlIo.VifUri);
        }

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
        public void PassFailDocumentsLoadAsTheirItemsExpect(string member, bool loads)
        {
            Assert.Equal(loads, Loads(XmlVifEditorResource.ResourceManager.GetString(member)));
        }
    }
}
