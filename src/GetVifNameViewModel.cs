/*
 * Holds and checks the VIF file name typed into the name dialog. The name starts as a default from
 * App.VIF, and each change raises notifications for both VifName and AllowSave. A binding that
 * rereads AllowSave runs the check, which as a side effect opens or closes FileNameValidStatus and
 * rewrites the text of both tooltips.
 */
namespace XmlVifEditor
{
    using System;
    using System.Windows.Controls;

    /// <summary>
    /// ViewModel for enter File Name window.
    /// </summary>
    public class GetVifNameViewModel : ObservableObject
    {
        public ToolTip FileNameValidStatus { get; } = new ToolTip
        { Content = m_GoodFileNameStatus };
        public ToolTip PossibleSaveStatus { get; } = new ToolTip
        { Content = m_DefaultSaveStatus };

        // Data item: Name of VIF file
        private string m_VifName;

        // Messages for FileName valid check.
        private const string m_DefaultSaveStatus = "Save VIF to file";
        private const string m_GoodFileNameStatus = "File Name for VIF";
        private const string m_MandatoryBadStatusMsg = @"File name cannot have any invalid characters (whitespace or any of / \ : * ? "" < > |)";

        /// <summary>
        /// Intialize the File Name and ToolTip Messages.
        /// </summary>
        public GetVifNameViewModel(int componentNumber = -1)
        {
            m_VifName = App.VIF.GenerateDefaultFileName(DefaultNameOnEmpty.Empty, componentNumber);
        }

        public string VifName
        {
            get { return m_VifName; }
            set
            {
                // Setting the same name again raises no notifications.
                if (value != m_VifName)
                {
                    m_VifName = value;
                    RaisePropertyChangedEvent("VifName");
                    RaisePropertyChangedEvent("AllowSave");
                }
            }
        }

        public bool AllowSave
        {
            get
            {
                // An empty name is refused quietly: the error tooltip is closed and reset, and
                // PossibleSaveStatus keeps its last text.
                if (string.IsNullOrEmpty(m_VifName))
                {
                    FileNameValidStatus.IsOpen = false;
                    FileNameValidStatus.Content = m_GoodFileNameStatus;
                    return false;
                }

                // If a character from VIFDefs.BadFileNameChars sits at, say, index 3, the index is
                // 3, okSave is false and the tooltip opens with the error; with no match, -1
                // allows saving.
                var badCharMatchIndex = m_VifName.IndexOfAny(VIFDefs.BadFileNameChars);
                var okSave = (badCharMatchIndex == -1);
                FileNameValidStatus.IsOpen = !okSave;
                FileNameValidStatus.Content = okSave ? m_GoodFileNameStatus : m_MandatoryBadStatusMsg;

                // This repeats the same test, so for "board1" with no bad characters the text
                // becomes "Save VIF to board1.xml", and otherwise it goes back to the default.
                PossibleSaveStatus.Content = ((!string.IsNullOrEmpty(m_VifName)) && (m_VifName.IndexOfAny(VIFDefs.BadFileNameChars) == -1)) ?
                    $"Save VIF to {m_VifName}.xml" : m_DefaultSaveStatus;

                return okSave;
            }
        }
    }
}
