/*
 * Keeps the VIF tab items beside the WPF TabControl they back. It uses them to choose the page the
 * view model shows, to build the text output and to attach components. Indices in TabControl.Items
 * are used directly as indices into VIFTabItems, so both lists must be in the same order.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;



namespace XmlVifEditor
{
    public class VIFTabControl
    {
        public VIFTabControl(TabControl ctrl)
        {
            TabControl = ctrl;

            // The main window's DataContext must already be a VifViewModel when this is built, or
            // the cast throws.
            ViewModel = (VifViewModel)Application.Current.MainWindow.DataContext;

            VIFTabItems = new List<VIFTabItem>();
        }

        public TabControl TabControl { get; }

        public List<VIFTabItem> VIFTabItems { get; }

        private VifViewModel ViewModel { get; }

        public void AddItem(VIFTabItem item)
        {
            VIFTabItems.Add(item);
        }

        /// <summary>
        /// Searches in list order and throws when no item has the id.
        /// </summary>
        public VIFTabItem GetTabItem(VIFTabItemId id)
        {
            foreach (var item in VIFTabItems)
                if (item.Id == id)
                    return item;

            throw new VIFEditorException(string.Format("Could not find VIF TabItem ({0}).", id));
        }

        /// <summary>
        /// The search starts at 1, so the first page is chosen only as the fallback. Example: if,
        /// of pages 0 to 3, only page 2 is required for this index, page 2 is shown.
        /// </summary>
        public void GotoFirstVisibleItem(int index)
        {
            for (var i = 1; i < TabControl.Items.Count; ++i)
                if (VIFTabItems[i].IsRequired(index))
                {
                    ViewModel.ComponentPageIndex = i;
                    return;
                }

            ViewModel.ComponentPageIndex = 0;
        }

        public void StayHereOrGoToFirstVisibleItem(int index)
        {
            // Keeps the current page when the selection is a valid index and that page is required
            // for this index.
            if (TabControl.SelectedIndex >= 0 && TabControl.SelectedIndex < TabControl.Items.Count &&
                VIFTabItems[TabControl.SelectedIndex].IsRequired(index))
                return;

            GotoFirstVisibleItem(index);
        }


        private string TextOnlyFieldOutput(VIFTextOnlyId id, string value)
        {
            // Null or whitespace-only values produce no line; other values are written untrimmed
            // inside quotes.
            if (string.IsNullOrEmpty(value))
                return string.Empty;

            if (string.IsNullOrEmpty(value.Trim()))
                return string.Empty;

            return VIFDefs.TextOutput(0,
                                      VIFTextIo.VIFTextOnlyIdsToNames[id],
                                      "\"" + value + "\"",
                                      "");
        }

        /// <summary>
        /// Output order is: the version comment header, the producer and specification lines, the
        /// four vendor fields, the product type line, a blank line, then each tab's output in list
        /// order.
        /// </summary>
        public string GenerateTextOutput(VIF vif, int index)
        {
            var outstr = string.Format("; \n; {0}\n; \n", App.AppVersionDescription);

            // Refreshes the version numbers before DocVersionDescription and DocSpecVersionString
            // are read below.
            App.UpdateDocVersionNumbers();

            outstr += string.Format("{0}: \"{1}\"\n{2}: \"{3}\"\n\n",
                                    VIFTextIo.VIFTextOnlyIdsToNames[VIFTextOnlyId.VIF_Producer],
                                    App.DocVersionDescription,
                                    VIFTextIo.VIFTextOnlyIdsToNames[VIFTextOnlyId.VIF_Specification],
                                    App.DocSpecVersionString);

            outstr += TextOnlyFieldOutput(VIFTextOnlyId.Vendor_Name, vif.Vendor_Name);
            outstr += TextOnlyFieldOutput(VIFTextOnlyId.Model_Part_Number, vif.Model_Part_Number);
            outstr += TextOnlyFieldOutput(VIFTextOnlyId.Product_Revision, vif.Product_Revision);
            outstr += TextOnlyFieldOutput(VIFTextOnlyId.TID, vif.TID);

            // A product type of -1 means none is set, and then no product type line is
            // written.
            if (vif.VIF_Product_Type != -1)
                outstr += VIFDefs.TextOutput(0,
                                             VIFTextIo.VIFTextOnlyIdsToNames[VIFTextOnlyId.VIF_Product_Type],
                                             vif.VIF_Product_Type.ToString(),
                                             VifViewModel.VIF_Product_Type_List[(int)vif.VIF_Product_Type].LabelText);

            outstr += "\n";

            foreach (var item in VIFTabItems)
                outstr += item.MakeTextOutput(vif, index);

            return outstr;
        }

        /// <summary>
        /// Fields are attached on every tab before any control set is attached, so each control set
        /// is attached only after all the component's fields exist.
        /// </summary>
        public void AttachComponent(ComponentBundle component)
        {
            foreach (var item in VIFTabItems)
                item.AttachFields(component);

            foreach (var item in VIFTabItems)
                item.AttachControlSet(component, VIFFieldLevel.Component);
        }
    }
}
