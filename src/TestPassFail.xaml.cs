/*
 * Runs a fixed set of built-in VIF samples through the editor's loading and validation code and
 * reports whether each one behaved as its entry expects. The constructor turns the TestItems list
 * into list box entries whose Tag holds the PassFailItem, so list order is also run order. Run,
 * Run All (which first selects every entry) and a double-click all call DoRun. DoRun walks the
 * selected entries, calls CheckPassFail for each and appends its report to the EditResults text
 * box. IsRunning is set for the duration of a run, and Window_Closing reads it to refuse closing.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;


namespace XmlVifEditor
{
    /// <summary>
    /// Interaction logic for TestPassFail.xaml
    /// </summary>
    public partial class TestPassFail : Window
    {

        /// <summary>
        /// Prefixed to the case label to form the name handed to VIFXmlIo.GetXmlDocument for XML
        /// cases; text cases pass the bare label to VIFTextIo.ReadVif.
        /// </summary>
        const string m_LogNamePrefix = "PASS/FAIL Test: ";

        /// <summary>
        /// True only from the start of DoRun until its finally block; Window_Closing cancels
        /// closing while it is set.
        /// </summary>
        bool IsRunning { get; set; }

        public TestPassFail()
        {
            InitializeComponent();
            // TestItems is a field initializer, so it is already filled when the constructor body
            // runs this loop; each case becomes one list entry labelled with its Label.
            foreach (PassFailItem item in TestItems)
            {
                // The Tag carries the case itself, so DoRun can recover it from a selected entry
                // with a cast.
                ListBoxItem listItem = new ListBoxItem()
                {
                    Content = item.Label,
                    Tag = item
                };
                ListboxVifs.Items.Add(listItem);
            }
        }

        /// <summary>
        /// One test case: the sample content (held in XML even for text-format cases), whether it
        /// should load, whether the resulting VIF should be valid, and whether it is read as XML or
        /// as text.
        /// </summary>
        private class PassFailItem
        {
            public string Label { get; }
            public string XML { get; }
            public bool ExpectedResult { get; }
            /// <summary>
            /// Only consulted for XML cases; text cases have no separate load step.
            /// </summary>
            public bool ExpectedLoadResult { get; }
            public bool IsXML { get; }
            /// <summary>
            /// isXml defaults to true, so only the text-format entries pass false.
            /// </summary>
            public PassFailItem(string label, string xml, bool expectedResult, bool expectedLoadResult, bool isXml = true)
            {
                Label = label;
                XML = xml;
                ExpectedResult = expectedResult;
                ExpectedLoadResult = expectedLoadResult;
                IsXML = isXml;
            }
        }

        /// <summary>
        /// The third argument is the expected IsValid result and the fourth the expected load
        /// result. For example, "Type-A - bad (no Product Power)" with (false, true) must load but
        /// then fail validation, while the "Bad XML" entries expect neither to succeed.
        /// </summary>
        private List<PassFailItem> TestItems = new List<PassFailItem>()
        {

            new PassFailItem("Good - Namespace - no prefix", XmlVifEditorResource.XML_Namespace_No_Prefix_xml, true, true),
            new PassFailItem("Good - Namespace - has prefix", XmlVifEditorResource.XML_Namespace_Prefix_xml, true, true),
            new PassFailItem("Good - Namespace - none", XmlVifEditorResource.XML_Namespace_None_xml, true, true),

            new PassFailItem("Bad XML - Namespace - no prefix", XmlVifEditorResource.Bad_XML_Namespace_No_Prefix_xml, false, false),
            new PassFailItem("Bad XML - Namespace - has prefix", XmlVifEditorResource.Bad_XML_Namespace_Prefix_xml, false, false),
            new PassFailItem("Bad XML - Namespace - none", XmlVifEditorResource.Bad_XML_Namespace_None_xml, false, false),
            new PassFailItem("Schema Violation - Namespace - no prefix", XmlVifEditorResource.Bad_Schema_Namespace_No_Prefix_xml, false, false),
            new PassFailItem("Schema Violation - Namespace - has prefix", XmlVifEditorResource.Bad_Schema_Namespace_Prefix_xml, false, false),
            new PassFailItem("Schema Violation - Namespace - none", XmlVifEditorResource.Bad_Schema_Namespace_None_xml, false, false),

            new PassFailItem("Bad - Other Namespace - no prefix", XmlVifEditorResource.XML_Other_Namespace_No_Prefix_xml, false, false),
            new PassFailItem("Bad - Other Namespace - has prefix", XmlVifEditorResource.XML_Other_Namespace_Prefix_xml, false, false),
            new PassFailItem("Bad - Other Namespace: invalid root - no prefix", XmlVifEditorResource.XML_Other_Namespace_No_Prefix_Bad_Root_xml, false, false),
            new PassFailItem("Bad - Other Namespace : invalid root - has prefix", XmlVifEditorResource.XML_Other_Namespace_Prefix_Bad_Root_xml, false, false),
            new PassFailItem("Bad - Other Namespace On child- no prefix", XmlVifEditorResource.XML_Other_Namespace_Child_No_Prefix_xml, false, false),
            new PassFailItem("Bad - Other Namespace On child - has prefix", XmlVifEditorResource.XML_Other_Namespace_Child_Prefix_xml, false, false),
            new PassFailItem("ReTimer - good", XmlVifEditorResource.Test__Retimer__Good__1_xml, true, true),
            new PassFailItem("Cable - good", XmlVifEditorResource.Test__Cable__Good__1_xml, true, true),

            new PassFailItem("Type-A - good", XmlVifEditorResource.Test__Type_A__Good__1__dfp1_xml, true, true),
            new PassFailItem("Type-A - good text (old - no Host_Supports_USB_Data)", XmlVifEditorResource.Test__Type_A__Old_no_Host_Supports_USB_Data__1__dfp1_txt, true, true, false),
            new PassFailItem("Type-A - bad text but should update (new - no Host_Supports_USB_Data)", XmlVifEditorResource.Test__Type_A__Bad_New_no_Host_Supports_USB_Data__1__dfp1_txt, true, true, false),
            new PassFailItem("Type-A - bad (no Product Power)", XmlVifEditorResource.Test__Type_A__Bad__1__dfp1_xml, false, true),
            new PassFailItem("Type-A - bad but should update (no Host_Supports_USB_Data)", XmlVifEditorResource.Test__Type_A__Bad__2__dfp1_xml, true, true),
            new PassFailItem("Type-A - bad (Host_Supports_USB_Data - no USB Host)", XmlVifEditorResource.Test__Type_A__Bad__3__dfp1_xml, false, true),

            new PassFailItem("Type-A/Type-C - good (no Host_Supports_USB_Data)", XmlVifEditorResource.Test__Type_A_Type_C__No_Host_Supports_USB_Data__1_xml, true, true),

            new PassFailItem("PD Sink - good", XmlVifEditorResource.Test__PD_Sink__Good__1__d_xml, true, true),

            new PassFailItem("DRP - good", XmlVifEditorResource.Test__DRP_Modes__Good__1__Port_xml, true, true),

            new PassFailItem("Multi-Retimer - bad", XmlVifEditorResource.Test__Retimer_Multi_In_xml, false, true),

            new PassFailItem("Multi-Legacy - good", XmlVifEditorResource.Test__Legacy_Multi__Good_xml, true, true),
            new PassFailItem("Multi-Legacy - bad", XmlVifEditorResource.Test__Legacy_Multi__Bad_xml, false, true),

            new PassFailItem("Multi-PD Sink - good", XmlVifEditorResource.Test__Legacy_PD_Sink__Good__1_xml, true, true),
            new PassFailItem("Multi-DRP - good", XmlVifEditorResource.Test__Multi_DRP_Modes__Good_xml, true, true),
            new PassFailItem("Multi-DRP - bad", XmlVifEditorResource.Test__Multi_DRP_Modes__Bad_xml, false, true),

            new PassFailItem("Multi-Cable - bad", XmlVifEditorResource.Test__Multi_Cable_Modes_In_xml, false, true),
            new PassFailItem("Multi-gang - good", XmlVifEditorResource.Test__Multi_gang__good__2_xml, true, true),
            new PassFailItem("Multi-gang - bad", XmlVifEditorResource.Test__Multi_gang__bad__2_xml, false, true),

            new PassFailItem("Multi-legacy with comments - good", XmlVifEditorResource.Test__Legacy_Multi__Good_comments_xml, true, true),

            new PassFailItem("Multiple Fields - bad", XmlVifEditorResource.Test__Multiple_Fields__Bad__1_xml, false, false),
            new PassFailItem("Multiple Field Groups - bad", XmlVifEditorResource.Test__Multiple_Field_Groups__Bad__1_xml, false, false),

            new PassFailItem("Field order (Original) - good", XmlVifEditorResource.Test__Field_Order__Good_Original__1_xml, true, true),
            new PassFailItem("Field/Field Group order (Original) - good", XmlVifEditorResource.Test__Field_and_Field_Group_Order__Good_Original__1_xml, true, true),
            new PassFailItem("Field Group order (Original) - good", XmlVifEditorResource.Test__Field_Group_Order__Good_Original__1_xml, true, true),
        };

        private void BtnExit_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Return true if the check was as expected.
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        private bool CheckPassFail(PassFailItem item)
        {
            bool testResult = false;

            if (item.IsXML)
            {
                // A null document counts as a failed load; the returned log is only appended to
                // the results in that case, and loadStatus is passed on to GenerateVif when a
                // document comes back.
                System.Xml.XmlDocument xmlDocument = VIFXmlIo.GetXmlDocument(item.XML, out string log, out XmlHandler.LoadStatus loadStatus, m_LogNamePrefix + item.Label);
                bool didLoad = xmlDocument != null;
                // Compares against the expectation, so a load that fails on purpose still counts
                // as matching.
                bool isExpectedLoadResult = (didLoad == item.ExpectedLoadResult);

                // Stays false when nothing loaded, so an entry that fails to load can only pass if
                // it also expects an invalid VIF.
                bool isValid = false;

                if (xmlDocument == null)
                {
                    // The leading newline puts the load log on its own line after the "Checking
                    // ..." text that DoRun has already written.
                    log = "\n" + log;
                    EditResults.Text += log;
                }
                else
                {
                    // Each component bundle is validated before vif.IsValid() is asked, so the
                    // components have been through ValidateDataBundle when IsValid reads them.
                    VIF vif = VIFXmlIo.GenerateVif(item.Label, xmlDocument, loadStatus, false);
                    foreach (ComponentBundle component in vif.Components)
                    {
                        VIFDefs.ValidateDataBundle(component);
                    }
                    isValid = vif.IsValid();
                }

                // The load line is written for every XML case; the validity line below is written
                // only when a document exists, since otherwise there is no VIF to judge.
                EditResults.Text += string.Format("\n{0} {1} ({2}).", item.Label, xmlDocument != null ? "LOADED" : "DID NOT LOAD", isExpectedLoadResult ? "as expected" : "*** NOT EXPECTED ***");

                if (xmlDocument != null)
                {
                    EditResults.Text += string.Format("\n{0} {1} ({2}).", item.Label, isValid ? "PASSED" : "FAILED", isValid == item.ExpectedResult ? "as expected" : "*** NOT EXPECTED ***");
                }

                // Both checks must match. For example, a "Bad XML" entry expects (false, false): a
                // null document gives didLoad false, which matches ExpectedLoadResult, and isValid
                // stays false, which matches ExpectedResult, so the entry counts as passing.
                testResult = isExpectedLoadResult && (isValid == item.ExpectedResult);
            }
            else
            {
                // Text cases go straight to VIFTextIo.ReadVif with no load check, so
                // ExpectedLoadResult is ignored and only validity is compared.
                VIF vif = VIFTextIo.ReadVif(item.Label, item.XML, false);

                // Runs the same per-component validation as the XML path, so IsValid sees
                // components in the same state on both paths.
                foreach (ComponentBundle component in vif.Components)
                {
                    VIFDefs.ValidateDataBundle(component);
                }

                bool isValid = vif.IsValid();
                testResult = isValid == item.ExpectedResult;
                // Text cases get a single result line, and its "as expected" marker is testResult
                // itself.
                EditResults.Text += string.Format("\n{0} {1} ({2}).", item.Label, isValid ? "PASSED" : "FAILED", testResult ? "as expected" : "*** NOT EXPECTED ***");
            }

            return testResult;
        }

        /// <summary>
        /// Checks each selected list entry in list order, writing a "Checking &lt;label&gt;..."
        /// line before each case's report, then colours the whole results box by the combined
        /// outcome.
        /// </summary>
        private void DoRun()
        {
            // Restored in finally, so the window title ends as it started, whatever the checks do
            // to it.
            string savedTitle = Title;
            // Starts true and is cleared by any case that does not behave as expected, or by an
            // exception.
            bool isAllGood = true;

            IsRunning = true;
            // Exit is disabled and IsRunning is set so the window cannot be closed mid-run. Both
            // are reset in finally.
            BtnExit.IsEnabled = false;
            // Each run starts from an empty log, which the newline check below relies on for the
            // first case.
            EditResults.Clear();

            try
            {
                // The wait cursor covers the whole run, and finally clears the override even after
                // an exception.
                Mouse.OverrideCursor = Cursors.Wait;
                foreach (ListBoxItem listItem in ListboxVifs.Items)
                {
                    if (listItem.IsSelected)
                    {
                        PassFailItem item = (PassFailItem)listItem.Tag;
                        // Separates cases with a newline without putting a blank line before the
                        // first one.
                        if (!string.IsNullOrEmpty(EditResults.Text))
                        {
                            EditResults.Text += "\n";
                        }

                        EditResults.Text += "Checking " + item.Label + "...";

                        if (!CheckPassFail(item))
                        {
                            isAllGood = false;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // An exception ends the loop, so selected entries after the one that threw are not
                // checked; the run counts as failed and the exception message goes into the log.
                isAllGood = false;
                EditResults.Text += string.Format("\n****************\nPass-Fail test threw an exception:\n    {0}\n****************", e.Message);
            }
            finally
            {
                // Runs on success and on exception, so the cursor override and the changed title
                // never outlive the run.
                Mouse.OverrideCursor = null;
                Title = savedTitle;
                IsRunning= false;
                BtnExit.IsEnabled = true;
            }

            // Set after finally, so a run stopped by an exception also shows in the bad colour,
            // because the catch cleared isAllGood.
            EditResults.Foreground = isAllGood ? AppColors.Good : AppColors.Bad;
        }

        private void ButtonRun_Click(object sender, RoutedEventArgs e)
        {
            DoRun();
        }

        private void ButtonRunAll_Click(object sender, RoutedEventArgs e)
        {
            // Sets IsSelected on each entry, which is what DoRun reads to decide which cases to
            // check.
            foreach (ListBoxItem listItem in ListboxVifs.Items)
            {
                listItem.IsSelected = true;
            }
            DoRun();
        }

        private void ListboxVifs_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Runs whatever is selected after the double-click, the same as the Run button.
            DoRun();
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Refuses closing only while IsRunning is set; at other times the window closes
            // normally.
            e.Cancel = IsRunning;
        }
    }
}
