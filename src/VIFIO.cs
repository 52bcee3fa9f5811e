using System;
using System.Linq;
using System.IO;
using System.Windows;

namespace XmlVifEditor
{
    /// <summary>
    /// Read and Write VIF files.
    /// </summary>
    static class VIFIO
    {



        /// <summary>
        /// Attempts to load the VIF from a text-based or XML VIF file.
        /// </summary>
        /// <param name="viewModel">
        /// View model that receives the loaded VIF.
        /// </param>
        /// <param name="filePath">
        /// Name of the file containing the VIF.
        /// </param>
        /// 
        public static bool LoadVif(VifViewModel viewModel, string filePath)
        {
            try
            {
                var contents = File.ReadAllText(filePath);
                // Empty files are rejected before the clear, so the current VIF stays loaded.
                if (string.IsNullOrEmpty(contents))
                {
                    return false;
                }

                // The existing VIF is cleared before parsing, so a file that fails to parse leaves
                // the editor empty rather than restoring the previous VIF.
                viewModel.DoClear(Application.Current.MainWindow, false, true);

                var vif = ReadVif(filePath, contents, false);
                bool success = vif != null;

                if (vif != null)
                {
                    viewModel.LoadVif(vif);
                }
                return success;
            }
            catch (Exception e)
            {
                // Any failure, including an unsupported extension, is logged without a message box
                // and reported as false.
                App.Log(e, LogLevel.Normal, LogMsgBox.NoShow);
            }
            return false;
        }

        /// <summary>
        /// Reads the VIF contents with the reader that matches the file's extension.
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="contents"></param>
        ///
        public static VIF ReadVif(string filePath, string contents, bool componentOnly, string extension = null, bool hideFailures = false)
        {

            VIF retVal = null;
            // A given extension is used in place of the one in filePath.
            switch (GetCleanExtension(filePath, extension))
            {
                case ".txt":
                    retVal = VIFTextIo.ReadVif(filePath, contents, componentOnly);
                    break;
                case ".xml":
                    retVal = VIFXmlIo.ReadVif(filePath, contents, componentOnly, hideFailures);
                    break;
                // Only .txt and .xml are accepted, compared in lower case, so ".XML" also matches.
                default:
                    throw new VIFEditBadArgumentsException(string.Format("{0} {1}", filePath, "is not a Vendor Info File."));
            }
            return retVal;
        }

        /// <summary>
        /// Returns the given extension, or else the extension of the file path, in lower case.
        /// </summary>
        private static string GetCleanExtension(string filePath, string extension = null)
        {
            if (extension != null)
            {
                return extension.ToLower();
            }
            // Path.GetExtension includes the leading dot, such as ".txt" for "a.TXT" after
            // lowering, which matches the case labels.
            return (Path.GetExtension(filePath) ?? string.Empty).ToLower();
        }
    }
}
