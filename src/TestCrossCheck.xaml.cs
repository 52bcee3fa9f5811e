/*
 * Runs round-trip checks of the VIF text and XML readers and writers against embedded resource
 * samples, and reports pass or fail for each sample in a results box. Each CrossCheckItem holds an
 * input XML, an expected output XML, and lists of input and expected output texts, and writes them
 * to Temp.* files when it is built. Because the item list is a field initializer, those files are
 * written as soon as the window is created. The constructor lists the items by label; DoRun walks
 * the selected entries and calls DoCrossCheck for each, which runs up to four checkbox-chosen
 * sub-tests. When its input loads, each sub-test builds a VIF, validates its components, generates
 * output, compares it with the expected content and saves the generated output as another Temp.*
 * file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Xml;
using System.Xml.Linq;
using System.Windows.Controls;
using System.ComponentModel;
using System.IO;

namespace XmlVifEditor
{
    /// <summary>
    /// Interaction logic for TestCrossCheck.xaml
    /// </summary>
    public partial class TestCrossCheck : Window
    {
        /// <summary>
        /// Prepended to the item label to form the log name passed to VIFXmlIo.GetXmlDocument, so
        /// load messages can be traced to the cross-check test and the sample.
        /// </summary>
        private const string m_LogNamePrefix = "In/Out Cross-check Test: ";

        /// <summary>
        /// Owner window, used only to reach TheVifTabControl.GenerateTextOutput, so text output is
        /// produced by the same code the editor uses.
        /// </summary>
        private MainWindow MainWindow;

        /// <summary>
        /// True only while DoRun is inside its try block; Window_Closing reads it to refuse closing
        /// mid-run.
        /// </summary>
        private bool IsRunning { get; set; } = false;
        /// <summary>
        /// Polled between items in DoRun and between sub-tests in DoCrossCheck; DoRun clears it
        /// both before and after a run, so a stop request cannot carry over to the next run.
        /// </summary>
        private bool StopTest = false;

        /// <summary>
        /// Field initializers run before the constructor body, so every item here is built,
        /// validated and writes its Temp.* files before InitializeComponent. A VIFEditorException
        /// from any item therefore propagates out of the TestCrossCheck constructor. Items with
        /// different in and out content use CrossCheckItem; the rest use CrossCheckItemMatch.
        /// </summary>
        private List<CrossCheckItem> TestItems = new List<CrossCheckItem>()
        {
            #region Test Cases

            new CrossCheckItemMatch
            (
                label: "ReTimer",
                xml: XmlVifEditorResource.Test__Retimer__Good__1_xml,
                firstText: XmlVifEditorResource.Test__Retimer__Good__1_txt
            ),
            new CrossCheckItemMatch
            (
                label: "Cable", 
                xml: XmlVifEditorResource.Test__Cable__Good__1_xml,
                firstText: XmlVifEditorResource.Test__Cable__Good__1_txt
            ),
            new CrossCheckItemMatch
            (
                label: "Type-A", 
                xml: XmlVifEditorResource.Test__Type_A__Good__1__dfp1_xml, 
                firstText: XmlVifEditorResource.Test__Type_A__Good__1__dfp1_txt
            ),
            new CrossCheckItem
            (
                label: "Type-A (old text)",
                xmlIn: XmlVifEditorResource.Test__Type_A__Old_text_no_Host_Supports_USB_Data__1__dfp1_xml, 
                xmlOut: XmlVifEditorResource.Test__Type_A__Old_text_no_Host_Supports_USB_Data__1__dfp1_xml,
                firstTextIn: XmlVifEditorResource.Test__Type_A__Old_no_Host_Supports_USB_Data__1__dfp1_txt,
                firstTextOut: XmlVifEditorResource.Test__Type_A__Old_no_Host_Supports_USB_Data__1__dfp1_expected_out_txt,
                textArrayIn: null,
                textArrayOut: null
            ),
            new CrossCheckItemMatch
            (
                label: "PD Sink", 
                xml: XmlVifEditorResource.Test__PD_Sink__Good__1__d_xml, 
                firstText: XmlVifEditorResource.Test__PD_Sink__Good__1__d_txt
            ),
            new CrossCheckItemMatch
            (
                label: "DRP", 
                xml: XmlVifEditorResource.Test__DRP_Modes__Good__1__Port_xml, 
                firstText: XmlVifEditorResource.Test__DRP_Modes__Good__1__Port_txt
            ),


                new CrossCheckItem
                (
                    label: "Multi-Retimer", 
                    xmlIn: XmlVifEditorResource.Test__Retimer_Multi_In_xml, 
                    xmlOut: XmlVifEditorResource.Test__Retimer_Multi_Out_xml,
                    firstTextIn: XmlVifEditorResource.Test__Retimer_Multi__Good__1a_txt,
                    firstTextOut: XmlVifEditorResource.Test__Retimer_Multi__Good__1a_txt,
                    textArrayIn: null,
                    textArrayOut: null
                ),
                new CrossCheckItemMatch
                (
                    label: "Multi-Legacy", 
                    xml: XmlVifEditorResource.Test__Legacy_Multi__Good_xml, 
                    firstText: XmlVifEditorResource.Test__Legacy_Multi__Good__1a__UFP_txt,
                    nextTexts: new string[]
                    {
                        XmlVifEditorResource.Test__Legacy_Multi__Good__1b__DFP1_txt,
                        XmlVifEditorResource.Test__Legacy_Multi__Good__1b__DFP2_txt 
                    }
                ),
                new CrossCheckItemMatch
                (
                    label: "Multi-PD Sink", 
                    xml: XmlVifEditorResource.Test__Legacy_PD_Sink__Good__1_xml, 
                    firstText: XmlVifEditorResource.Test__Legacy_PD_Sink__Good__1__d1_txt,
                    nextTexts: new string[]
                    {
                        XmlVifEditorResource.Test__Legacy_PD_Sink__Good__1__d2_txt
                    }
                ),
                new CrossCheckItem
                (
                    label: "Multi-Cable-Modes", 
                    xmlIn: XmlVifEditorResource.Test__Multi_Cable_Modes_In_xml, 
                    xmlOut: XmlVifEditorResource.Test__Multi_Cable_Modes_Out_xml, 
                    firstTextIn: XmlVifEditorResource.Test__Multi_Cable_Modes__Good__1_txt,
                    firstTextOut: XmlVifEditorResource.Test__Multi_Cable_Modes__Good__1_txt,
                    textArrayIn: null,
                    textArrayOut: null
                ),
                new CrossCheckItemMatch
                (
                    label: "Multi-DRP-Modes", 
                    xml: XmlVifEditorResource.Test__Multi_DRP_Modes__Good_xml, 
                    firstText: XmlVifEditorResource.Test__Multi_DRP_Modes__Good__1__Port1_txt,
                    nextTexts: new string[] 
                    {
                        XmlVifEditorResource.Test__Multi_DRP_Modes__Good__1__Port2_txt
                    }
                )

            #endregion
        };

        /// <summary>
        /// Holds one test sample. Index 0 of TextStringsIn and TextStringsOut is always the
        /// required first text, and any further entries come from the optional arrays, in order.
        /// </summary>
        private class CrossCheckItem
        {
            public string Label { get; }
            public string XmlIn { get; }
            public string XmlOut { get; }

            public List<string> TextStringsIn { get; } = new List<string>();
            public List<string> TextStringsOut { get; } = new List<string>();

            /// <summary>
            /// Passed to string.Split with RemoveEmptyEntries, so the Temp text files contain only
            /// non-blank lines. Either Unix or Windows line endings split correctly.
            /// </summary>
            private readonly string[] m_SplitSeparator = { "\n", "\r\n" };
            /// <summary>
            /// Rejects null or empty values for the label, both XML strings, both first texts and
            /// every entry of the optional arrays. The arrays themselves may be null, which adds
            /// nothing. After validation, it writes the inputs and expected outputs to files in the
            /// current directory so a failing check can be inspected by hand.
            /// </summary>
            public CrossCheckItem(string label, string xmlIn, string xmlOut, string firstTextIn, string firstTextOut, string[] textArrayIn, string[] textArrayOut)
            {
                if (string.IsNullOrEmpty(label))
                {
                    throw new VIFEditorException("Internal error: NULL label argument.");
                }
                this.Label = label;

                if ( string.IsNullOrEmpty(xmlIn) )
                {
                    throw new VIFEditorException("Internal error: NULL xml argument.");
                }
                this.XmlIn = xmlIn;
                if ( string.IsNullOrEmpty(xmlOut) )
                {
                    throw new VIFEditorException("Internal error: NULL xml argument.");
                }
                this.XmlOut = xmlOut;

                if ( string.IsNullOrEmpty(firstTextIn) )
                {
                    throw new VIFEditorException("Internal error: NULL text argument.");
                }
                this.TextStringsIn.Add(firstTextIn);
                if ( string.IsNullOrEmpty(firstTextOut) )
                {
                    throw new VIFEditorException("Internal error: NULL text argument.");
                }
                this.TextStringsOut.Add(firstTextOut);
                if (textArrayIn != null)
                {
                    foreach (var item in textArrayIn)
                    {
                        if (string.IsNullOrEmpty(item))
                        {
                            throw new VIFEditorException("Internal error: NULL text argument.");
                        }
                        this.TextStringsIn.Add(item);
                    }
                }
                if (textArrayOut != null)
                {
                    foreach (var item in textArrayOut)
                    {
                        if (string.IsNullOrEmpty(item))
                        {
                            throw new VIFEditorException("Internal error: NULL text argument.");
                        }
                        this.TextStringsOut.Add(item);
                    }
                }

                // File names use the sanitized label, for example Temp.{label}-in.xml and
                // Temp.{label}-Expected-Out.xml. Two items whose labels sanitize to the same
                // string would overwrite each other's files.
                File.WriteAllText($"Temp.{VIFDefs.SanitizeFileName(Label)}-in.xml", XmlIn);
                File.WriteAllText($"Temp.{VIFDefs.SanitizeFileName(Label)}-Expected-Out.xml", XmlOut);
                // The index in the name matches the list position, so a two-text item writes
                // Temp.{label}.0-in.txt and Temp.{label}.1-in.txt.
                for (int i = 0; i < this.TextStringsIn.Count(); i++)
                {
                    File.WriteAllLines($"Temp.{VIFDefs.SanitizeFileName(Label)}.{i}-in.txt", this.TextStringsIn[i].Split(this.m_SplitSeparator, StringSplitOptions.RemoveEmptyEntries));
                }
                for (int i = 0; i < this.TextStringsOut.Count(); i++)
                {
                    File.WriteAllLines($"Temp.{VIFDefs.SanitizeFileName(Label)}.{i}-Expected-out.txt", this.TextStringsOut[i].Split(this.m_SplitSeparator, StringSplitOptions.RemoveEmptyEntries));
                }
            }
        }
        /// <summary>
        /// Covers samples whose output must equal their input. The same XML and the same texts are
        /// passed as both the in and the out values. When nextTexts is omitted, params supplies an
        /// empty array rather than null, so the base loops add nothing and each list holds one
        /// text.
        /// </summary>
        private class CrossCheckItemMatch : CrossCheckItem
        {
            public CrossCheckItemMatch(string label, string xml, string firstText, params string[] nextTexts):
            base(label, xml, xml, firstText, firstText, nextTexts, nextTexts)
            {
            }
        }






        /// <summary>
        /// Each list entry keeps its CrossCheckItem in Tag, which DoRun casts back to find what to
        /// test. All four sub-test checkboxes start checked.
        /// </summary>
        public TestCrossCheck(MainWindow mainWindow)
        {
            this.MainWindow = mainWindow;

            this.InitializeComponent();

            foreach (CrossCheckItem item in this.TestItems)
            {
                ListBoxItem lbi = new ListBoxItem()
                {
                    Content = item.Label,
                    Tag = item,
                };
                this.ListboxVifs.Items.Add(lbi);
            }

            this.CheckboxTextToText.IsChecked = true;
            this.CheckboxXmlToXml.IsChecked = true;
            this.CheckboxTextToXml.IsChecked = true;
            this.CheckboxXmlToText.IsChecked = true;
        }

        private void BtnExit_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Runs every selected list entry in list order and appends a "Checking" line plus a PASSED
        /// or FAILED line per item. The results text turns green or red only at the end, reflecting
        /// whether all checks passed and no exception occurred.
        /// </summary>
        private void DoRun()
        {
            // DoCrossCheck overwrites the title with the current item and sub-test, so the
            // original title is restored in the finally block.
            string savedTitle = this.Title;
            bool success = true;
            this.EditResults.Clear();
            this.StopTest = false;
            // IsRunning and the disabled Exit button block closing during a run. The finally block
            // resets them even if a sub-test throws.
            this.IsRunning = true;
            this.BtnExit.IsEnabled = false;
            try
            {
                Mouse.OverrideCursor = Cursors.Wait;
                foreach (System.Windows.Controls.ListBoxItem item in this.ListboxVifs.Items)
                {
                    if (this.StopTest)
                    {
                        break;
                    }
                    if (item.IsSelected)
                    {
                        CrossCheckItem cci = (CrossCheckItem)item.Tag;
                        // A newline is inserted only between items, so the first item's line
                        // starts at the top of the cleared box.
                        if ( ! string.IsNullOrEmpty( this.EditResults.Text ) )
                        {
                            this.EditResults.Text += "\n";
                        }
                        this.EditResults.Text += $"Checking {cci.Label}...";
                        bool retval = this.DoCrossCheck(cci);
                        this.EditResults.Text += $"\n{cci.Label} {(retval ? "PASSED" : " *** FAILED ***")}.";
                        if ( ! retval )
                        {
                            success = false;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception ends the whole run and marks it failed.
                success = false;
                this.EditResults.Text += $"\n****************\nCross-check test threw an exception:\n    {ex.Message}\n****************";
            }
            finally
            {
                Mouse.OverrideCursor = null;
                this.Title = savedTitle;
                this.IsRunning = false;
                this.StopTest = false;
                this.BtnExit.IsEnabled = true;
            }

            this.EditResults.Foreground = success ? AppColors.Good : AppColors.Bad;
        }

        /// <summary>
        /// Selects every entry and re-checks all four sub-tests before running, so Run All always
        /// performs the full set regardless of earlier choices.
        /// </summary>
        private void ButtonRunAll_Click(object sender, RoutedEventArgs e)
        {
            foreach (ListBoxItem lbi in this.ListboxVifs.Items)
            {
                lbi.IsSelected = true;
            }

            this.CheckboxTextToText.IsChecked = true;
            this.CheckboxXmlToXml.IsChecked = true;
            this.CheckboxTextToXml.IsChecked = true;
            this.CheckboxXmlToText.IsChecked = true;

            this.DoRun();
        }  

        /// <summary>
        /// For example, label L, test type X2T and index 1 give Temp.{sanitized L}.1-out.X2T.txt,
        /// which sits next to that item's Temp.{sanitized L}.1-Expected-out.txt.
        /// </summary>
        private string MakeTextOutFileName(string label, string testType, int index)
        {
            return $"Temp.{VIFDefs.SanitizeFileName(label)}.{index}-out.{testType}.txt";
        }

        /// <summary>
        /// For example, test type X2X gives Temp.{sanitized label}-out.X2X.xml, for comparison with
        /// Temp.{sanitized label}-Expected-Out.xml.
        /// </summary>
        private string MakeXmlOutFileName(string label, string testType)
        {
            return $"Temp.{VIFDefs.SanitizeFileName(label)}-out.{testType}.xml";
        }

        /// <summary>
        /// Splits on line breaks and drops empty entries. For example, "a\r\n\r\nb\n" becomes ["a",
        /// "b"], so blank lines and trailing newlines never affect a comparison.
        /// </summary>
        private string[] MakeTextOutputStrings(string text)
        {
            string[] separator = { "\n", "\r\n" };
            return text.Split(separator, StringSplitOptions.RemoveEmptyEntries);
        }

        /// <summary>
        /// Compares texts line by line after MakeTextOutputStrings, exact and case-sensitive. Line
        /// count is checked first, so an extra or missing non-blank line fails even if every shared
        /// line matches. Differences in blank lines or line-ending style alone still pass.
        /// </summary>
        private bool CompareTextOutput( string inText, string outText )
        {
            string[] inLines = MakeTextOutputStrings(inText);
            string[] outLines = MakeTextOutputStrings(outText);
            if (inLines.Count() != outLines.Count())
            {
                return false;
            }

            for (int i = 0; i < inLines.Count(); i++)
            {
                if (inLines[i] != outLines[i])
                {
                    return false;
                }
            }

            return true;
        }

        // Text input, compare to text output.
        private bool TextToText(CrossCheckItem item)
        {
            // Only the first input text is read, and only the first generated VIF (index 0) is
            // compared with the first expected text. DoCrossCheck calls this only for single-text
            // items.
            VIF vif = VIFTextIo.ReadVif(item.Label, item.TextStringsIn[0], false);
            foreach (var component in vif.Components)
            {
                VIFDefs.ValidateDataBundle(component);
            }
            string textOutput = this.MainWindow.TheVifTabControl.GenerateTextOutput(vif, 0);
            bool retval = this.CompareTextOutput(item.TextStringsOut[0], textOutput);
            // The generated output is saved whether or not it matched, so failures can be compared
            // against the Expected-out file.
            File.WriteAllLines(this.MakeTextOutFileName(item.Label, "T2T", 0), this.MakeTextOutputStrings(textOutput));

            this.SubCheckResultsTextOutput(retval, "text", "text");
            return retval;
        }

        //  XML input, compare to XML output.
        private bool XmlToXml(CrossCheckItem item)
        {
            // A null document means the input XML did not load. Its errors are appended to the
            // results and the sub-test fails without generating or saving any output.
            XmlDocument xmlDoc = VIFXmlIo.GetXmlDocument(item.XmlIn, out string errs, out XmlHandler.LoadStatus loadStatus, m_LogNamePrefix + item.Label);
            if (xmlDoc == null)
            {
                errs = $"\n{errs}";
                this.EditResults.Text += errs;
                return false;
            }

            VIF vif = VIFXmlIo.GenerateVif(item.Label, xmlDoc, loadStatus, false);
            // FixInput runs on the VIF built from XML, and the same step appears in XmlToText. The
            // text-input paths do not call it.
            vif.FixInput();
            // The expected XML is loaded through the same loader so both sides go through
            // identical parsing. This reuses and overwrites loadStatus, which is no longer needed
            // after GenerateVif.
            XmlDocument expectedXmlDoc = VIFXmlIo.GetXmlDocument(item.XmlOut, out string expectedErrs, out loadStatus, m_LogNamePrefix + item.Label);
            if (expectedXmlDoc == null)
            {
                expectedErrs = $"\n{expectedErrs}";
                this.EditResults.Text += expectedErrs;
                return false;
            }

            foreach (var component in vif.Components)
            {
                VIFDefs.ValidateDataBundle(component);
            }
            // Both documents are re-parsed into XDocument so the comparison is structural via
            // XNode.DeepEquals, not a raw string compare of OuterXml.
            var expectedXml = XDocument.Parse(expectedXmlDoc.OuterXml);
            XmlDocument xout = VIFXmlIo.GenerateXmlOutput(vif, -1);
            var outputXml = XDocument.Parse(xout.OuterXml);
            bool retval = this.CompareXmlOutput(outputXml, expectedXml);

            xout.Save(MakeXmlOutFileName(item.Label, "X2X"));
            this.SubCheckResultsTextOutput(retval, "xml", "xml");
            return retval;
        }

        private bool CompareXmlOutput( XDocument inXml, XDocument outXml )
        {
            return XNode.DeepEquals( inXml, outXml );
        }

        // Text input, compare to XML output.
        private bool TextToXml(CrossCheckItem item)
        {
            // Like TextToText, this reads only the first input text. The expected XML is loaded
            // after the VIF is built and validated, so a bad expected file fails the sub-test only
            // after that work is done.
            VIF vif = VIFTextIo.ReadVif(item.Label, item.TextStringsIn[0], false);
            foreach (var component in vif.Components)
            {
                VIFDefs.ValidateDataBundle(component);
            }
            XmlDocument xmlDoc = VIFXmlIo.GetXmlDocument(item.XmlOut, out string errs, out XmlHandler.LoadStatus loadStatus, m_LogNamePrefix + item.Label);
            if (xmlDoc == null)
            {
                errs = $"\n{errs}";
                this.EditResults.Text += errs;
                return false;
            }

            var expectedXml = XDocument.Parse(xmlDoc.OuterXml);
            XmlDocument xout = VIFXmlIo.GenerateXmlOutput(vif, -1);
            var outputXml = XDocument.Parse(xout.OuterXml);

            bool retval = this.CompareXmlOutput(expectedXml, outputXml);

            xout.Save(MakeXmlOutFileName(item.Label, "T2X"));
            this.SubCheckResultsTextOutput(retval, "text", "xml");
            return retval;
        }

        /// <summary>
        /// Appends one indented result line under the current item. The optional suffix identifies
        /// which VIF of a multi-VIF item the line refers to.
        /// </summary>
        private void SubCheckResultsTextOutput( bool retval, string fromStr, string toStr, string additional = "" )
        {
            this.EditResults.Text += "\n    ";
            if ( retval )
            {
                this.EditResults.Text += $"{fromStr} input equals {toStr} output{additional}.";
            }
            else
            {
                this.EditResults.Text += $"{fromStr} input does NOT equal {toStr} output{additional}.";
            }
        }

        // XML input, compare to text output.
        private bool XmlToText(CrossCheckItem item)
        {
            XmlDocument xmlDoc = VIFXmlIo.GetXmlDocument(item.XmlIn, out string errs, out XmlHandler.LoadStatus loadStatus, m_LogNamePrefix + item.Label);
            if (xmlDoc == null)
            {
                errs = $"\n{errs}";
                this.EditResults.Text += errs;
                return false;
            }

            VIF vif = VIFXmlIo.GenerateVif(item.Label, xmlDoc, loadStatus, false);
            vif.FixInput();
            foreach (var component in vif.Components)
            {
                VIFDefs.ValidateDataBundle(component);
            }

            bool retval = true;
            // Generates one text output per expected text, using the loop index as the VIF index
            // passed to GenerateTextOutput. For example, a Match item with two next texts checks
            // indices 0, 1 and 2, and every index is saved and reported even after a failure.
            for (int i = 0; i < item.TextStringsOut.Count(); i++)
            {
                string expectedText = item.TextStringsOut[i];
                string textOutput = this.MainWindow.TheVifTabControl.GenerateTextOutput(vif, i);
                bool success = this.CompareTextOutput(expectedText, textOutput);
                File.WriteAllLines(this.MakeTextOutFileName(item.Label, "X2T", i), this.MakeTextOutputStrings(textOutput));

                // The "of" count comes from TextStringsIn, which equals the out count for Match
                // items and for items built with null arrays.
                this.SubCheckResultsTextOutput(success, "xml", "text", $" (VIF {i+1} of {item.TextStringsIn.Count()})");
                if ( ! success )
                {
                    retval = false;
                }
            }

            return retval;
        }

        //
        // Run the four test cases for this VIF output. Mix of VIF and XML input and output text and XML.
        // Each of the four sub-test has debug file outputs, even if they fail their match.
        // x Text to XML
        // x Text to Text
        // x XML to Text
        // x XML to XML
        //
        private bool DoCrossCheck(CrossCheckItem item)
        {
            // Sub-test results are ANDed into retval without short-circuiting, so a failing
            // sub-test does not prevent later ones from running. IsChecked is a nullable bool, so
            // only an explicit true enables a sub-test.
            bool retval = true;

            // Text to Text - Read text, generate text out - compare.
            if ( this.CheckboxTextToText.IsChecked == true && item.TextStringsIn.Count == 1 ) // Text In to Text Out is only suport for single VIF inputs.
            {
                this.Title = $"{item.Label} - text to text";
                if (!this.TextToText(item))
                {
                    retval = false;
                }
            }
            // Checking StopTest after each sub-test lets a stop request end this item early; the
            // partial result is still reported by DoRun.
            if (this.StopTest) { return retval; }

            // XML to XML - Read XML, generate XML out - compare.
            if (this.CheckboxXmlToXml.IsChecked == true)
            {
                this.Title = $"{item.Label} - xml to xml";
                if (!this.XmlToXml(item))
                {
                    retval = false;
                }
            }
            if (this.StopTest) { return retval; }

            // Test to XML - Read Text, generate XMLOut - compare.
            if (this.CheckboxTextToXml.IsChecked == true && item.TextStringsIn.Count == 1) // Text In to XML Out is only suport for single VIF inputs.
            {
                this.Title = $"{item.Label} - text to xml";
                if (!this.TextToXml(item))
                {
                    retval = false;
                }
            }
            if (this.StopTest) { return retval; }

            // XML to Text - read XML, generate TextOut - compare.
            if (this.CheckboxXmlToText.IsChecked == true)
            {
                this.Title = $"{item.Label} - xml to text";
                if (!this.XmlToText(item))
                {
                    retval = false;
                }
            }

            return retval;
        }

        private void ButtonRun_Click(object sender, RoutedEventArgs e)
        {
            this.DoRun();
        }

        private void ListboxVifs_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            this.DoRun();
        }

        /// <summary>
        /// Closing is refused while a run is in progress, which keeps the window and its controls
        /// alive until DoRun has finished with them.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            e.Cancel = this.IsRunning;
        }
    }
}
