/*
 * Checks the embedded VendorInfoFileSchema against documents read the way XmlHandler reads them.
 * Validate loads the schema into a set, then reads the given text through a validating reader
 * whose parser context binds the empty prefix to the VIF namespace. Every schema or document
 * warning and error lands in one list that the tests inspect. AddItems writes the writer's order
 * lists recursively to build the largest document the writers can produce. The theory then feeds
 * small broken Component bodies and expects exactly one error that names the culprit.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Schema;
using Xunit;

namespace XmlVifEditor.Tests
{
    /// <summary>
    /// The embedded VendorInfoFileSchema, read with the settings XmlHandler uses (XmlHandler itself
    /// logs through App, which needs WPF).
    /// </summary>
    public class SchemaTests
    {
        const string Ns = VIFXmlIo.VifUri;

        /// <summary>
        /// Same as the overload below, for callers that need only the events.
        /// </summary>
        internal static List<ValidationEventArgs> Validate(string contents) => Validate(contents, out _);

        /// <summary>
        /// Returns every event raised while the schema compiles and the text loads. Because a
        /// handler is attached, validation problems are collected rather than thrown, but malformed
        /// XML still throws XmlException out of Load.
        /// </summary>
        internal static List<ValidationEventArgs> Validate(string contents, out XmlDocument doc)
        {
            var events = new List<ValidationEventArgs>();
            var schemas = new XmlSchemaSet();
            // Schema compile events share the list, so the assertion below fails the test if the
            // embedded schema itself is broken.
            schemas.ValidationEventHandler += (s, e) => events.Add(e);
            schemas.Add(null, XmlReader.Create(new StringReader(XmlVifEditorResource.VendorInfoFileSchema)));
            Assert.Empty(events);

            // The settings, the namespace manager and the parser context all use the same
            // NameTable.
            var settings = new XmlReaderSettings { Schemas = schemas, ValidationType = ValidationType.Schema, NameTable = new NameTable() };
            // With warnings reported, an element the schema has no declaration for still adds an
            // event, so callers that expect an empty list also rule out warnings.
            settings.ValidationFlags |= XmlSchemaValidationFlags.ReportValidationWarnings;
            settings.ValidationEventHandler += (s, e) => events.Add(e);
            var nsmgr = new XmlNamespaceManager(settings.NameTable);
            // Binding the empty prefix to Ns makes an unprefixed element with no xmlns resolve
            // into the VIF namespace.
            nsmgr.AddNamespace("", Ns);
            var context = new XmlParserContext(settings.NameTable, nsmgr, "", XmlSpace.Default);
            doc = new XmlDocument();
            // Validation runs while Load reads, so events are complete once this returns.
            doc.Load(XmlReader.Create(new StringReader(contents), settings, context));
            return events;
        }

        // Writes every id of the order list as GenerateXmlOutput and DataBundleCollection.AppendToXml
        // do: a field with a value attribute and text, a list holding two items.
        static void AddItems(XmlElement parent, List<ValidatableId> order)
        {
            foreach (ValidatableId id in order)
            {
                XmlElement e = parent.OwnerDocument.CreateElement(id.ToString(), Ns);
                parent.AppendChild(e);
                // An unassigned bundle marks a plain field, which gets a value attribute and
                // comment text and no children.
                if (id.BundleId == BundleId.Unassigned)
                {
                    e.SetAttribute("value", "1");
                    e.InnerText = "comment";
                    continue;
                }
                // Writing two items per list checks that the schema lets each bundle repeat.
                for (int i = 0; i < 2; i++)
                {
                    XmlElement item = parent.OwnerDocument.CreateElement(VIFXmlIo.DataBundleNames[id.BundleId], Ns);
                    e.AppendChild(item);
                    // Each item is filled from its own bundle's order list, so nested bundles are
                    // covered to any depth.
                    AddItems(item, VIFXmlIo.DataBundleSchemaOrders[id.BundleId]);
                }
            }
        }

        [Fact]
        public void AcceptsEveryElementOfTheWritersOrderLists()
        {
            var doc = new XmlDocument();
            XmlElement vif = doc.CreateElement("", "VIF", Ns);
            doc.AppendChild(vif);
            foreach (string name in new[] { "VIF_Specification", "VIF_App", "Vendor_Name", "Model_Part_Number", "Product_Revision", "TID", "VIF_Product_Type", "Certification_Type" })
            {
                vif.AppendChild(doc.CreateElement(name, Ns)).InnerText = "x";
            }
            // Clearing the placeholder text leaves VIF_App holding only the three child elements.
            vif["VIF_App"].InnerText = "";
            foreach (string name in new[] { "Vendor", "Name", "Version" })
            {
                vif["VIF_App"].AppendChild(doc.CreateElement(name, Ns)).InnerText = "x";
            }
            AddItems((XmlElement)vif.AppendChild(doc.CreateElement("Product", Ns)), VIFXmlIo.SchemaOrderProduct);
            AddItems((XmlElement)vif.AppendChild(doc.CreateElement("Component", Ns)), VIFXmlIo.SchemaOrderComponent);
            // A second, empty Component checks that Component may repeat and may have no content.
            vif.AppendChild(doc.CreateElement("Component", Ns));

            // OuterXml carries the namespace declarations of the elements created in Ns, and no
            // event of any severity may appear.
            Assert.Empty(Validate(doc.OuterXml));
        }

        [Theory]
        [InlineData("<Component><Port_Label>1</Port_Label><Not_A_Field value=\"1\"/></Component>", "Not_A_Field")]
        [InlineData("<Component><Port_Label>1</Port_Label><Port_Label>2</Port_Label></Component>", "Port_Label")]
        [InlineData("<Component><Num_Snk_PDOs value=\"1\"/><SnkPdoList><SnkPDO/></SnkPdoList><SnkPdoList><SnkPDO/></SnkPdoList></Component>", "SnkPdoList")]
        [InlineData("<Component><Port_Label>1</Port_Label><o:Connector_Type xmlns:o=\"urn:other\" value=\"2\"/></Component>", "urn:other")]
        public void RefusesUndeclaredRepeatedAndForeignElements(string component, string named)
        {
            // No xmlns on purpose: XmlHandler reads unprefixed names in the VIF namespace.
            var events = Validate("<VIF><VIF_Product_Type value=\"0\"/>" + component + "</VIF>");

            // Exactly one event shows that the rest of the document is valid and that only the
            // named part is refused.
            var e = Assert.Single(events);
            Assert.Equal(XmlSeverityType.Error, e.Severity);
            Assert.Contains(named, e.Message);
        }
    }
}
